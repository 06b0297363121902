/*
 * Shows a list of engine faults: either the active faults the fault service holds for one engine,
 * or the faults read from a profile session's log. Those logged faults can cover one engine, or
 * every engine when _engineId is -1. Each load builds a new DisplayFault collection and sets
 * HasFaults and NoFaultsText for the page. While the page is visible, OnAppearing subscribes to
 * new-fault, module-disconnect and cloud sign-in messages, and OnDisappearing removes them. A
 * refresh first sends each of the session's stored faults to the cloud service, one at a time, and
 * then reloads the list.
 */
using MobileDiagnosticApp.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Services;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Globalization.Resx;
using Fault = MobileDiagnosticApp.Core.Models.Faults.Fault;

namespace MobileDiagnosticApp.ViewModels {
  /// <summary>
  /// VM for faults page
  /// </summary>
  public class FaultsViewModel : BasePageViewModel {

    #region Properties

    #region Private like fields

    bool _hasFaults;
    bool _isRefreshing;
    bool _readingLog;
    ICommand _refreshCommand;
    ICommand _clearFaultLogCommand;
    ObservableCollection<DisplayFault> _faults = new ObservableCollection<DisplayFault>();

    string _noFaultsText;
    bool _isLogPreview;

    IFaultService _faultService;
    bool _isActive;
    int _engineId = 1;
    string _sessionId;
    List<IStoredFault> _workingList;
    #endregion

    public bool HasFaults {
      get => _hasFaults;
      set {
        _hasFaults = value;

        OnPropertyChanged(nameof(HasFaults));
      }
    }

    public bool IsRefreshing {
      get => _isRefreshing;
      set {
        _isRefreshing = value;

        OnPropertyChanged(nameof(IsRefreshing));
      }
    }

    public bool ReadingLog {
      get => _readingLog;
      set {
        _readingLog = value;

        OnPropertyChanged(nameof(ReadingLog));
      }
    }

    /// <summary>
    /// Collection of faults
    /// </summary>
    public ObservableCollection<DisplayFault> Faults {
      get => _faults;
      set {
        _faults = value;

        OnPropertyChanged(nameof(Faults));
      }
    }

    /// <summary>
    /// Refresh command
    /// </summary>
    public ICommand RefreshCommand {
      get => _refreshCommand;
      set {
        _refreshCommand = value;

        OnPropertyChanged(nameof(RefreshCommand));
      }
    }

    public ICommand ClearFaultLogCommand {
      get { return _clearFaultLogCommand; }
      set {
        _clearFaultLogCommand = value;
        OnPropertyChanged(nameof(ClearFaultLogCommand));
      }
    }

    public string NoFaultsText {
      get => _noFaultsText;
      set {
        _noFaultsText = value;

        OnPropertyChanged(nameof(NoFaultsText));
      }
    }

    public bool IsLogPreview {
      get => _isLogPreview;
      set {
        _isLogPreview = value;

        OnPropertyChanged(nameof(IsLogPreview));
      }
    }
    #endregion

    #region CONSTRUCTOR(S)


    /// <summary>
    /// Active or logged mode depends on isActive, and the session id is read from the current
    /// profile session once, here. ClearFaultLogCommand stays null with this constructor and the
    /// next one.
    /// </summary>
    public FaultsViewModel(int engineId, bool isActive) : base(engineId) {
      _engineId = engineId;
      _isActive = isActive;
      _sessionId = DependencyService.Get<IProfileService>().CurrentSession.Id;
      _faultService = DependencyService.Get<IFaultService>();

      RefreshCommand = new Command(async () => await OnRefreshCommandExecute());

      GetFaults();

    }


    /// <summary>
    /// Always logged mode, limited to the given session and to this engine's position.
    /// </summary>
    public FaultsViewModel(string sessionId, int engineId) : base(engineId) {
      _engineId = engineId;
      _isActive = false;
      Title = AppResources.LoggedFaults;
      _sessionId = sessionId;
      _faultService = DependencyService.Get<IFaultService>();
      RefreshCommand = new Command(async () => await OnRefreshCommandExecute());
      GetFaults();
    }

    /// <summary>
    /// The -1 engine id is the value GetFaultLog checks to skip the engine filter. Only this
    /// constructor sets ClearFaultLogCommand, which clears the fault log and then pops this page.
    /// </summary>
    public FaultsViewModel(string sessionId) : base() {// used to view single session faults
      _isActive = false;
      _engineId = -1;
      Title = AppResources.LoggedFaults;
      IsLogPreview = true;
      _sessionId = sessionId;
      _faultService = DependencyService.Get<IFaultService>();
      RefreshCommand = new Command(async () => await OnRefreshCommandExecute());
      ClearFaultLogCommand = new Command(() => {
                                           DependencyService.Get<IProfileService>().ClearFaultLog();
                                           Shell.Current.Navigation.PopAsync();
                                       });
      GetFaults();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Called by the constructors, OnAppearing, refreshes, fault alerts and module disconnects, so
    /// every reload picks its source and empty-list text by _isActive.
    /// </summary>
    void GetFaults() {
      if(_isActive) {
        NoFaultsText = AppResources.NoActiveFaults;
        GetActiveFaults();
      }
      else {
        NoFaultsText = AppResources.NoLoggedFaults;
        GetFaultLog();
      }
    }

    /// <summary>
    /// Gets active faults only
    /// </summary>
    public void GetActiveFaults() {
      var faults = _faultService.GetActiveFaultsByEngineId(_engineId);

      // For example, three active faults on engine 2 give HasFaults true and three rows.
      HasFaults = faults.Count > 0;

      // The collection is replaced rather than edited, so the Faults setter raises the change for
      // the bound list.
      Faults = new ObservableCollection<DisplayFault>(faults.Select(fault => new DisplayFault(fault)));

    }

    public async void
      GetFaultLog() {
      IEnumerable<IStoredFault> storedFaults;
      // In both branches only faults of this session with RetrievedFromLog set to true are kept.
      if(_engineId == -1) {// pull all faults for the session, no need for the engine
        storedFaults = DependencyService.Get<GenericDataAccess.IRepositoryHelper>()
                                        .GetAllFromRepository<IStoredFault>().Where(sf => sf.SessionId == _sessionId && sf.RetrievedFromLog == true);

      }
      else
        storedFaults = DependencyService.Get<GenericDataAccess.IRepositoryHelper>()
                                        .GetAllFromRepository<IStoredFault>().Where(sf => sf.SessionId == _sessionId && sf.RetrievedFromLog == true && sf.EnginePosition == _engineId);

      // Sorted by engine runtime, highest first; HasFaults is then read from the new collection.
      Faults = new ObservableCollection<DisplayFault>(storedFaults.OrderByDescending(f => f.EngineRuntime).Select(f => new DisplayFault(f)));
      HasFaults = Faults.Count > 0;
    }

    void SubscribeToMessages() {
      // The alert's fault argument is not used: OnFaultAlert reloads the whole list.
      MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) => OnFaultAlert(arg));

      MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) => UpdateBLEStatus(arg));
      // The list refreshes only when the cloud reports a successful sign-in (true), the active
      // faults' texts with it. A sign-out leaves the list as it is.
      MessagingCenter.Subscribe<ICloudService, bool>(this, "CloudAuthUpdate", async (service, value) => {
        if(value) {
          await _faultService.RefreshFaultData();
          await OnRefreshCommandExecute();
        }
      });


    }

    void OnFaultAlert(IFault fault) {
      GetFaults();
    }

    /// <summary>
    /// Invoked when refresh command is executed
    /// </summary>
    async Task OnRefreshCommandExecute() {
      MetricsManager.TrackEvent(eEventCategory.Faults, "Faults Pull Refresh");
      // The flag is raised before the cloud work and lowered only after the list has been
      // reloaded.
      IsRefreshing = true;
      await RefreshFaultData();
      GetFaults();
      IsRefreshing = false;
    }

    void UpdateBLEStatus(string bleStatus) {
      // Only the exact status "DISCONNECTED" acts: the service's active faults are cleared, then
      // the list is reloaded on the UI thread.
      if(bleStatus == "DISCONNECTED") {
        _faultService.ClearAllActiveFaults();

        Device.BeginInvokeOnMainThread(() => GetFaults());
      }
    }

    public void OnAppearing() {

      // Dismisses the notification whose id is this engine id.
      DependencyService.Get<INotify>().CancelNotification((NotificationId)_engineId);
      SubscribeToMessages();
      HasFaults = false;
      GetFaults();

      // If any shown fault is not yet processed, a refresh starts. It is not awaited, so
      // OnAppearing returns before the refresh ends.
      if(Faults.Any(f => !f.IsProcessed)) {
        OnRefreshCommandExecute();
      }
    }

    public void OnDisappearing() {
      UnsubscribeFromMessages();
    }

    /// <summary>
    /// Removes the three subscriptions made in SubscribeToMessages before the base class cleanup.
    /// </summary>
    public override void UnsubscribeFromMessages() {

      MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);

      MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
      MessagingCenter.Unsubscribe<ICloudService, bool>(this, "CloudAuthUpdate");
      BaseUnsubscribe();
    }

    async Task RefreshFaultData() {
      // Without a signed-in user the refresh does nothing, and the caller just reloads local data.
      if(!DependencyService.Get<ICloudService>().IsUserAuthenticated)
        return;

      var session = DependencyService.Get<GenericDataAccess.IRepositoryHelper>().GetByKey<IProfileSession>(_sessionId);

      try {

        var storedFaults = session.Faults;
        // _workingList is replaced only when the session has faults. With none, any list left from
        // an earlier refresh is kept.
        if(storedFaults.Count > 0)
          _workingList = new List<IStoredFault>(storedFaults);

        await ProcessWorkingFaults();

      }
      catch(Exception ex) {
        SystemLog.Instance.Error("SavedFaultsListViewModel.RefreshFaultData() msg: " + ex.Message);
        // The exception is logged and not rethrown, so OnRefreshCommandExecute still reloads the
        // list and sets IsRefreshing back to false.
      }


    }

    async Task ProcessWorkingFaults() {
      // Handles only the head of the list. ProcessSavedFault removes it and calls back here, so
      // three faults give three RefreshFault calls in order and leave the list empty.
      if(_workingList != null && _workingList.Count > 0) {
        await ProcessSavedFault(_workingList[0]);
      }
    }

    async Task ProcessSavedFault(IStoredFault fault) {

      try {
        await DependencyService.Get<ICloudService>().RefreshFault(fault);
        _workingList.Remove(fault);
        await ProcessWorkingFaults();

      }
      catch(Exception ex) {
        // When RefreshFault throws, the fault stays at the head of _workingList and the chain
        // stops. The remaining faults wait for the next refresh.
        SystemLog.Instance.Error(ex.Message);
      }
    }
    #endregion
  }
}
