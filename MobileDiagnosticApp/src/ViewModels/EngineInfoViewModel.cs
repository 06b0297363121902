/*
 * Picks the display data for one engine from the shared OnlineViewModel instance by engine id. Ids
 * 1 to 4 map to Engine1 through Engine4, and any other id leaves EngineData null.
 */
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class EngineInfoViewModel : BasePageViewModel
    {
        public Models.EngineDisplayData EngineData { get; set; }

        public EngineInfoViewModel(int engineId)
            : base(engineId)
        {
            OnlineViewModel onlineViewModel = OnlineViewModel.Instance;

            // Each branch stores the value the property holds now; a later reassignment of that
            // property on OnlineViewModel does not change EngineData here.
            if (engineId == 1)
                EngineData = onlineViewModel.Engine1;
            if (engineId == 2)
                EngineData = onlineViewModel.Engine2;
            if (engineId == 3)
                EngineData = onlineViewModel.Engine3;
            if (engineId == 4)
                EngineData = onlineViewModel.Engine4;
        }
    }
}
