/*
 * Supplies a module data page with an upper-cased title, the shared engine data from
 * OnlineViewModel.Instance and the current session's name. The name is null when there is no
 * current session. It is read once in the constructor and read again only when RefreshOnAppearing
 * is called.
 */
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;

namespace MobileDiagnosticApp.ViewModels
{
    public class ModuleDataViewModel : BasePageViewModel
    {
        public ModuleDataViewModel () : base()
        {
            Title = AppResources.ModuleData.ToUpper();
            EngineData = OnlineViewModel.Instance;
            SessionName = DependencyService.Get<IProfileService>().CurrentSession?.SessionName;
        }
        
        public OnlineViewModel EngineData { get; set; }

        string _sessionName;

        public string SessionName
        {
            get => _sessionName;
            set
            {
                _sessionName = value;
                OnPropertyChanged(nameof(SessionName));
            }
        }

        public void RefreshOnAppearing()
        {
            SessionName = DependencyService.Get<IProfileService>().CurrentSession?.SessionName;
        }

    }
}
