using System.Collections.Generic;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using Xamarin.Forms;
using XF_Plugins_Charting.Models;

namespace MobileDiagnosticApp.ViewModels
{
    /// <summary>
    /// Run history of one engine: one bar per stored rpm band, in hours. Without a session id it
    /// shows the current session and, while a module is connected, the live engine hours; with a
    /// session id it shows that stored session.
    /// </summary>
    public class RunHistViewModel : BasePageViewModel
    {
        private readonly string _sessionId;
        private readonly int _engineId;
        private bool _connected;
        private string _totalHours;

        public PropertyWatchingObservableCollection<DataPoint> Data { get; } = new PropertyWatchingObservableCollection<DataPoint>();

        public EngineDisplayData EngineData { get; }

        public bool Connected
        {
            get => _connected;
            set
            {
                _connected = value;
                OnPropertyChanged();
            }
        }

        public string TotalHours
        {
            get => _totalHours;
            set
            {
                _totalHours = value;
                OnPropertyChanged();
            }
        }

        public RunHistViewModel(int engineId) : this(null, engineId)
        {
        }

        public RunHistViewModel(string sessionId, int engineId) : base(engineId)
        {
            Title = AppResources.RunHist;
            _sessionId = sessionId;
            _engineId = engineId;
            EngineData = OnlineViewModel.Instance.EngineDataById(engineId);
            LoadBands();
        }

        /// <summary>
        /// The bands of the current session arrive after connecting, so they are read again each
        /// time the page shows.
        /// </summary>
        public override void ViewIsAppearing()
        {
            base.ViewIsAppearing();
            LoadBands();
        }

        private void LoadBands()
        {
            var session = _sessionId == null
                ? DependencyService.Get<IProfileService>().CurrentSession
                : DependencyService.Get<IRepositoryHelper>().GetByKey<IProfileSession>(_sessionId);
            var engine = session?.GetEngineInfo(_engineId);

            Connected = _sessionId == null && DependencyService.Get<IBLEService>().IsModuleConnected;
            TotalHours = engine?.Runtime.ToString("F1");

            Data.Clear();
            var bands = engine?.GetRuntimeBands().OrderBy(b => b.Index).ToList() ?? new List<IRuntimeBand>();
            foreach (var band in bands)
            {
                // The last band has no upper limit, so it reads "low+" as in the report.
                var range = band == bands.Last() ? band.RpmLow + "+" : band.RpmLow + "-" + band.RpmHigh;
                Data.Add(new DataPoint { Range = range, Value = band.TimeInMinutes / 60.0 });
            }
        }
    }
}
