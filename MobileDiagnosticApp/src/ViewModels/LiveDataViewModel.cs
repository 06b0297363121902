/*
 * Drives a carousel of live engine data pages and keeps three things in step: the carousel, the
 * session profile's stored page list, and the engine and module page configs. The page list is
 * read from the session's ActiveSensors JSON and becomes one primary view model per page, plus an
 * optional trailing add page. Selection pages send added, removed and updated messages, and each
 * one rebuilds part of the carousel. Each change turns module broadcasting off, edits the carousel
 * and rebuilds the view, pushes channel configs to the engine service, saves on the module and
 * turns broadcasting back on. Page switches go to the module one at a time, gated until the
 * module's set page reply arrives, and busy state follows the module's download messages.
 */
using MobileDiagnosticApp.Controls.Carousel;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.ViewModels
{
    public class LiveDataViewModel : BasePageViewModel
    {
        /// <summary>
        /// Carousel view that owns this view model; RebuildCarousel is called on it after every
        /// change to Pages so the view matches the collection.
        /// </summary>
        private LiveDataCarouselPage _page;
        private LiveDataAddPageViewModel _addPageVm;
        /// <summary>
        /// Page id the module last confirmed as shown, set only from a successful set page reply;
        /// it starts at 0, which matches the first page.
        /// </summary>
        private int _currentActivePageId;
        private int _engineId;
        /// <summary>
        /// Ordered carousel entries: primary pages by position, then the add page last when fewer
        /// than five pages exist.
        /// </summary>
        private ObservableCollection<ICarouselViewModel> _pages;
        /// <summary>
        /// Page id to a pair of (default sensors, active sensors), filled only while removing a
        /// page from the middle so configs can be shifted down.
        /// </summary>
        private Dictionary<int, Tuple<List<OptionalSensors>, List<OptionalSensors>>> _sensorsDictionary;
        private bool _editVisible;
        private bool _addVisible;
        private bool _isBusy;
        private ICarouselViewModel _currentPage;
        private ICommand _addSensorDataCommand;
        private ICommand _addPageCommand;


        /// <summary>
        /// Collection of child nav page viewmodels
        /// </summary>
        public ObservableCollection<ICarouselViewModel> Pages
        {
            get => _pages;
            set
            {
                // SetProperty raises the change for the new collection; selecting its first entry
                // then drives the edit and add toggles through the CurrentPage setter.
                SetProperty(ref _pages, value);
                // An empty collection gives null here, which the CurrentPage setter ignores, so
                // the previous selection stays.
                CurrentPage = Pages.FirstOrDefault();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggle edit mode up/down
        /// </summary>
        public bool EditVisible
        {
            get => _editVisible;
            set
            {
                _editVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggle add mode up/down
        /// </summary>
        public bool AddVisible
        {
            get => _addVisible;
            set
            {
                _addVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Show busy indicator
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Skipping equal values avoids a change notification each time busy status is
                // recomputed with no change.
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The current page in the carousel
        /// </summary>
        public ICarouselViewModel CurrentPage
        {
            get => _currentPage;
            set
            {
                // Null is ignored so a carousel that briefly reports no item does not clear the
                // selection or the toggles.
                if (value == null) return;
                SetProperty(ref _currentPage, value);

                // A primary page shows the edit control and asks the module to switch only when it
                // is not already on that page, so swiping back to the confirmed page sends
                // nothing.
                if (_currentPage is LiveDataPrimaryViewModel pageVm)
                {
                    if (_currentActivePageId != pageVm.PageId)
                        SetModuleCurrentPage(pageVm.PageId);
                    
                    EditVisible = true;
                    AddVisible = false;
                }
                else if (_currentPage is LiveDataAddPageViewModel addVm)
                {
                    // The add page hides editing because it has no sensors of its own and offers
                    // only the add action.
                    EditVisible = false;
                    AddVisible = true;
                }
            }
        }

        /// <summary>
        /// Add sensor data launch command
        /// </summary>
        public ICommand AddSensorDataCommand
        {
            get => _addSensorDataCommand;
            set
            {
                _addSensorDataCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Add page browser launch command
        /// </summary>
        public ICommand AddPageCommand
        {
            get => _addPageCommand;
            set
            {
                _addPageCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gate for module page switches: false while a set page request is waiting for its reply,
        /// so swipes made in the meantime send no further requests.
        /// </summary>
        private bool _currentPageSet = true;

        /// <summary>
        /// Subscriptions are made before the pages are built, and busy status is read last from the
        /// module's connection state.
        /// </summary>
        public LiveDataViewModel(LiveDataCarouselPage page, int engineId) : base(engineId)
        {
            _page = page;
            _engineId = engineId;

            SubscribeToMessages();

            AddSensorDataCommand = new Command(async () => await AddSensorDataExecuted());

            AddPageCommand = new Command(async () => await AddPageExecuted());

            BuildNavPages();
            SetBusyStatus();
            _currentPageSet = true;
        }

        #region "Private Methods"
        /// <summary>
        /// Generate viemodel collection
        /// </summary>
        private void BuildNavPages()
        {
            // Assigned through the setter with an empty collection, so CurrentPage is left
            // untouched until the first page is added below.
            Pages = new ObservableCollection<ICarouselViewModel>();
            var sensorPageList = new List<SensorPage>();
            if (!string.IsNullOrEmpty(DependencyService.Get<IProfileService>()?.CurrentSession?.ActiveSensors))
            {
                try
                {
                    // A parse failure is logged and leaves the list empty, which falls through to
                    // the single default page below.
                    sensorPageList = (List<SensorPage>)JsonConvert.DeserializeObject(DependencyService.Get<IProfileService>().CurrentSession.ActiveSensors, typeof(List<SensorPage>));
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error(
                        "LiveDataViewModel constructor failure to parse active sensor [" + DependencyService
                            .Get<IProfileService>().CurrentSession.ActiveSensors + "] error: " + ex.Message);
                }
            }

            // With no stored pages, page 0 titled with the engine resource is created and written
            // back to the session, so later reads of the profile find at least one page.
            if (sensorPageList.Count < 1)
            {
                var page0 = new SensorPage
                {
                    PageId = 0,
                    Title = AppResources.Engine
                };
                sensorPageList.Add(page0);
                DependencyService.Get<IProfileService>().CurrentSession?.SetActiveSensors(JsonConvert.SerializeObject(sensorPageList));
            }

            // Page ids come from the stored list in its order; the carousel position of each page
            // matches its order in that list.
            foreach (var page in sensorPageList)
            {
                var pageVm = new LiveDataPrimaryViewModel(page.PageId, _engineId);
                Pages.Add(pageVm);
            }

            _addPageVm = new LiveDataAddPageViewModel();
            // The add page is shown only while fewer than five pages exist; for example, four
            // stored pages give five entries with the add page last, and five stored pages give no
            // add page.
            if (sensorPageList.Count < 5)  Pages.Add(_addPageVm);

            // Pages always holds at least page 0 here, so First cannot fail; the module is asked
            // to switch only if page 0 is not the confirmed page.
            CurrentPage = Pages.First();
        }

        /// <summary>
        /// CleanUp called upon viewmodel popped off the navigation stack
        /// </summary>
        public void CleanUp()
        {
            // Each child page gets its own CleanUp before the collection is dropped.
            if (_pages != null)
            {
                foreach (var p in _pages)
                    p.CleanUp();
            }
            // The backing field is cleared directly, so no property change is raised while the
            // view is being torn down.
            _pages = null;
            UnsubscribeFromMessages();
            // Forces a collection after the pages and subscriptions are released.
            GC.Collect();
        }

        /// <summary>
        /// Subscribe to messages
        /// </summary>
        private void SubscribeToMessages()
        {
            // The selection page sends the affected page id with each of these three messages; the
            // handlers run asynchronously and each sets busy while it works.
            MessagingCenter.Subscribe<LiveDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_ADDED",
                async (sender, arg) => { await AddPage(arg); });

            MessagingCenter.Subscribe<LiveDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_REMOVED",
                async (sender, arg) => { await RemovePage(arg); });

            MessagingCenter.Subscribe<LiveDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_UPDATED",
                async (sender, arg) => { await SensorsUpdated(arg); });

            // The default sensor list that arrives here is stored against the module's confirmed
            // page, not against the page being viewed.
            MessagingCenter.Subscribe<ChannelHelper, List<OptionalSensors>>(this, "ENGINE_DEFAULT_PAGE_CONFIGURED", (sender, arg) =>
            {
                // Set the default active sensors for the current page.
                DefaultPageConfigComplete(arg);
            });

            // Subscribe to set page action
            MessagingCenter.Subscribe<IModuleService, ModuleSetPageArgs>(this, MobileDiagnosticApp.Core.Models.BLE.ModuleConstants.MODULE_SET_PAGE_COMPLETE,
                (sender, args) => { SetCurrentPageResponse(args); });

            // Subscribe to rpm bands download complete
            MessagingCenter.Subscribe<IModuleService>(this, MobileDiagnosticApp.Core.Models.BLE.ModuleConstants.MODULE_DOWNLOAD_RPMBANDS_COMPLETE,
                (sender) => { SetBusyStatus(); });
        }

        /// <summary>
        /// Also removes the download in progress and faults complete subscriptions, which
        /// SetBusyStatus adds only after the connection data read finishes.
        /// </summary>
        public override void UnsubscribeFromMessages()
        {
            // Unsubscribe from messages
            MessagingCenter.Unsubscribe<LiveDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_ADDED");
            MessagingCenter.Unsubscribe<LiveDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_REMOVED");
            MessagingCenter.Unsubscribe<LiveDataSelectionViewModel, int>(this, "ENGINE_SENSOR_PAGE_UPDATED");
            MessagingCenter.Unsubscribe<ChannelHelper, List<OptionalSensors>>(this, "ENGINE_DEFAULT_PAGE_CONFIGURED");
            MessagingCenter.Unsubscribe<IModuleService, ModuleSetPageArgs>(this, MobileDiagnosticApp.Core.Models.BLE.ModuleConstants.MODULE_SET_PAGE_COMPLETE);
            MessagingCenter.Unsubscribe<IModuleService>(this, MobileDiagnosticApp.Core.Models.BLE.ModuleConstants.MODULE_DOWNLOAD_RPMBANDS_COMPLETE);
            MessagingCenter.Unsubscribe<IModuleService>(this, MobileDiagnosticApp.Core.Models.BLE.ModuleConstants.MODULE_DOWNLOAD_IN_PROGRESS);
            MessagingCenter.Unsubscribe<IModuleService, string>(this, MobileDiagnosticApp.Core.Models.BLE.ModuleConstants.MODULE_DOWNLOAD_FAULTS_COMPLETE);
        }

        /// <summary>
        /// Launch add sensor data page
        /// </summary>
        private async Task AddSensorDataExecuted()
        {
            // The add page has no page id, so the fallback of -1 stops the selection page from
            // opening while it is selected.
            var currentPageId = (CurrentPage as LiveDataPrimaryViewModel)?.PageId ?? -1;
            if (currentPageId >= 0)
                await Shell.Current.Navigation.PushModalAsync(new LiveDataSelectionPage(currentPageId),false);
        }

        /// <summary>
        /// Launch sensor data browser
        /// </summary>
        /// <returns></returns>
        private async Task AddPageExecuted()
        {
            // Passes -1 instead of a page id and animates the modal, unlike the sensor edit
            // launch.
            await Shell.Current.Navigation.PushModalAsync(new LiveDataSelectionPage(-1),true);
        }


        /// <summary>
        /// Set the busy status based on downloading rpm bands state
        /// </summary>
        public void SetBusyStatus()
        {
            // Busy until the module reports that its connection data read is complete; this runs
            // at construction and again when rpm bands finish downloading.
            IsBusy = !DependencyService.Get<IModuleService>().ConnectionDataReadComplete;
            if (!IsBusy)
            {
                // Once the first read is done, later downloads toggle busy: the in progress
                // message sets it and the faults complete message clears it.
                MessagingCenter.Subscribe<IModuleService>(this, ModuleConstants.MODULE_DOWNLOAD_IN_PROGRESS,
                    (sender) => { SetBusyStatus(true); });

                MessagingCenter.Subscribe<IModuleService, string>(this, ModuleConstants.MODULE_DOWNLOAD_FAULTS_COMPLETE,
                    (sender, args) => { SetBusyStatus(false); });
            }
        }

        /// <summary>
        /// Overload used by the download message handlers to set the flag directly without checking
        /// the module.
        /// </summary>
        private void SetBusyStatus(bool isBusy)
        {
            IsBusy = isBusy;
        }


        /// <summary>
        /// Prepare the module to change pages
        /// </summary>
        public async Task<bool> ToggleBroadcast(bool turnOn)
        {
            // The module's success flags decide what to do. With turnOn true and
            // BroadcastOffSuccess true, broadcasting is turned on and BroadcastOnSuccess is
            // returned; when the matching flag is not set, nothing is sent and true is returned.
            var moduleSvc = DependencyService.Get<IModuleService>();
            if (turnOn && moduleSvc.BroadcastOffSuccess)
            {
                await moduleSvc.TurnOnBroadCasting();
            }
            else if (!turnOn && moduleSvc.BroadcastOnSuccess)
            {
                await moduleSvc.TurnOffBroadCasting();
            }
            else
                return true;

            // Reads the flag for the requested state after the call, so the result is false when
            // the module did not report success.
            return turnOn ? moduleSvc.BroadcastOnSuccess : moduleSvc.BroadcastOffSuccess;

        }

        /// <summary>
        /// Tell the module to switch pages
        /// </summary>
        public void SetModuleCurrentPage(int pageId)
        {
            // A request still waiting for its reply blocks this one, and it is not queued, so a
            // page swiped to during the wait is not sent to the module.
            if (!_currentPageSet) return;
            _currentPageSet = false;
            // The gate is reopened only by SetCurrentPageResponse, which handles the module's set
            // page complete message.
            DependencyService.Get<IModuleService>()?.SetCurrentPage(pageId, false);
        }


        public void SetCurrentPageResponse(ModuleSetPageArgs args)
        {
            // A reply with PageId -1 means the switch failed. It reopens the gate and leaves
            // _currentActivePageId unchanged, so a later swipe sends a new switch request.
            _currentPageSet = true;

            // A successful reply records the confirmed page; a reply marked as an init reply also
            // returns the carousel to its first entry.
            if (args.PageId != -1)
            {
                _currentActivePageId = args.PageId;
                SystemLog.Instance.Info("******LiveDataViewModel: Current page response set:SUCCESS");
                if (args.OnInit)
                {
                    // Comparing first avoids re-running the CurrentPage setter, and with it
                    // another switch request, when the first page is already shown.
                    if (CurrentPage != Pages?.FirstOrDefault())
                        CurrentPage = Pages.FirstOrDefault();
                }
            }
        }


        /// <summary>
        /// Add the page to PageConfig
        /// </summary>
        private async Task AddPage(int pageId)
        {
            // Broadcasting stays off while the carousel and the configs change and is turned back
            // on at the end.
            IsBusy = true;
            MetricsManager.TrackEvent(eEventCategory.Engine, "Engine Data Page Added");
            SystemLog.Instance.Info("LiveDataViewModel: User added data page.");
            await ToggleBroadcast(false);

            // New pages go just before the add page, which always sits at the end while it exists.
            var addIndex = Pages.IndexOf(_addPageVm);
            var pageVm = new LiveDataPrimaryViewModel(pageId, _engineId);
            Pages.Insert(addIndex, pageVm);
            // With the add page at index 4 there are now five primary pages, so the add page is
            // dropped; for example, [P0,P1,P2,P3,Add] becomes [P0,P1,P2,P3,P4].
            if (addIndex >= 4) Pages.Remove(_addPageVm); // at 5 pages: remove add page viewmodel
            OnPropertyChanged(nameof(Pages));
            _page.RebuildCarousel();
            // Selects the new page, which also asks the module to switch to it when the gate is
            // open.
            CurrentPage = Pages[addIndex];
            // Pushes the new page's default and active sensors to the engine and saves the page
            // config on the module.
            await UpdateModulePageConfig(pageId);
            await ToggleBroadcast(true);
            IsBusy = false;
        }

        
        /// <summary>
        /// Removing the highest numbered page only deletes it; removing any other page shifts the
        /// ids and configs of every later page down by one.
        /// </summary>
        private async Task RemovePage(int pageId)
        {
            IsBusy = true;
            MetricsManager.TrackEvent(eEventCategory.Engine, "Engine Data Page Deleted");
            SystemLog.Instance.Info($"LiveDataViewModel: User removed data page: [{pageId}].");

            // page given to remove
            var page = Pages.FirstOrDefault(x => (x as LiveDataPrimaryViewModel)?.PageId == pageId);
            // An id with no matching primary page leaves everything as it was, with busy cleared.
            if (page == null)
            {
                IsBusy = false;
                return;
            }

            await ToggleBroadcast(false);
            var engineService = DependencyService.Get<IEngineService>();

            var isLastPage = false;
            // Page 0 is never treated as last, so removing it always goes through the shifting
            // branch.
            if (pageId != 0)  // ignore page 0 checks
            {
                // The last primary page is Count - 2 when the add page is present and Count - 1
                // when it is absent; for example, [P0,P1,P2,Add] gives 4 - 2 = 2, and five pages
                // with no add page give 5 - 1 = 4.
                var addIndex = Pages.IndexOf(_addPageVm);

                // 'last page' is last config shown in carousel visual
                if (pageId == Pages.Count - (addIndex < 1 ? 1 : 2))
                    isLastPage = true;

                SystemLog.Instance.Debug("** IsLastPage : **" + isLastPage);
            }
            // Case 1: This is the last page....just need to delete the page and set the current page to zero and move on.
            if (isLastPage)
            {
                // Removes the page's channel config from the engine before the view model is
                // cleaned up and removed.
                await engineService.RemovePageChannelConfig(pageId);
                page.CleanUp();
                Pages.Remove(page);
                // Removing a page always leaves fewer than five, so the add page is put back at
                // the end when it was absent.
                if (Pages.IndexOf(_addPageVm) < 1) Pages.Add(_addPageVm);
                OnPropertyChanged(nameof(Pages));
                _page.RebuildCarousel();
                CurrentPage = Pages[0];
            }
            // Case 2: This not the last page, we need to update all pages after this page to shift them up to one position back.
            else
            {
                // Get all Page Ids Default and Active Sensors to prevent setting bugs
                _sensorsDictionary = await GatherAllDefaultAndActiveSensors();

                // Find the last page by index
                var lastPageId = -1;
                // Finds the highest page id before removal; its engine slot is the one left over
                // after the shift.
                for(var i =0; i < Pages.Count; i++)
                {
                    if(Pages[i] is LiveDataPrimaryViewModel pageVm)
                    {
                        if(pageVm.PageId > lastPageId)
                            lastPageId = pageVm.PageId;
                    }
                }

                // Dispose of page and update the page id dictionary by removing and reordering dependent objects
                // Remove the deleted page VM safely
                var viewModel = page;
                // Kept in its own variable because the view model is cleaned up and its page id is
                // renumbered for later pages.
                var deletedPageId = pageId; // so that we can remove it from dictionary later on (viewmodel is gone)
                viewModel.CleanUp();
                Pages.Remove(viewModel);

                // The dictionary is keyed by carousel position (0 to Count - 1), which includes
                // the add page's position.
                _sensorsDictionary.Remove(deletedPageId);

                // Safe batch dictionary index updating
                var updateKeyValues = new List<Tuple<int, List<OptionalSensors>, List<OptionalSensors>>>();
                // Moves are collected first because the dictionary cannot change while its keys
                // are being enumerated. Removing page 1 from keys 0 to 4 gives moves 2 to 1, 3 to
                // 2 and 4 to 3.
                foreach (var key in _sensorsDictionary.Keys)
                {
                    if (key > deletedPageId)
                    {
                        var newKey = key - 1;
                        var oldItem = _sensorsDictionary[key];
                        updateKeyValues.Add(new Tuple<int, List<OptionalSensors>, List<OptionalSensors>>(newKey, oldItem.Item1, oldItem.Item2));
                    }
                }

                // Update the keys after the deleted key by modifying the (active) deleted key value to the new key
                if (updateKeyValues != null && updateKeyValues.Count > 0)
                {
                    foreach (var keyValue in updateKeyValues)
                    {
                        // Overwrites keys that are still present and adds those that the removal
                        // freed; the highest old key is left in place with its old value.
                        if (_sensorsDictionary.ContainsKey(keyValue.Item1))
                            _sensorsDictionary[keyValue.Item1] = new Tuple<List<OptionalSensors>, List<OptionalSensors>>(keyValue.Item2, keyValue.Item3);
                        else _sensorsDictionary.Add(keyValue.Item1, new Tuple<List<OptionalSensors>, List<OptionalSensors>>(keyValue.Item2, keyValue.Item3));
                    }
                }

                // Update the profile and module sensor configs.
                var sensorPages = GetProfileSensorPages();
                // Renumbers every primary page from the deleted position on, so ids match carousel
                // positions again, and rewrites each page's engine config from the shifted
                // dictionary entry.
                for (var i = deletedPageId; i < Pages.Count; i++)
                {
                    if (Pages[i] is LiveDataPrimaryViewModel pageVm)
                    {
                        pageVm.PageId = i;
                        // The profile list is indexed by position, so the entry at the same
                        // position receives the new id.
                        sensorPages[i].PageId = i;

                        var sensors = _sensorsDictionary[i];
                        await engineService.EditPageChannelConfigs(i, sensors.Item1, sensors.Item2);
                    }
                }

                var moduleService = DependencyService.Get<IModuleService>();

                // Moves the module to page 0 when it is not already there before the highest
                // engine slot is removed.
                if (_currentActivePageId != 0)
                {
                    await moduleService.SetCurrentPage(0, false);
                }

                // After the shift, the highest page's config is held one slot lower, so the old
                // highest slot is removed from the engine and the module config is saved.
                await engineService.RemovePageChannelConfig(lastPageId);
                await moduleService.SavePageConfig();
                // Restores the add page at the end, since the page count has dropped below five.
                if (Pages.IndexOf(_addPageVm) < 1) Pages.Add(_addPageVm);
                OnPropertyChanged(nameof(Pages));
                _page.RebuildCarousel();
                // Selects page 0, and then the renumbered page list is serialized back into the
                // session profile.
                CurrentPage = Pages[0];

                // update the active  sensor profile
                DependencyService.Get<IProfileService>().CurrentSession.SetActiveSensors(JsonConvert.SerializeObject(sensorPages));
            }

            // Both removal branches turn broadcasting back on and clear busy.
            await ToggleBroadcast(true);
            IsBusy = false;
        }


        /// <summary>
        /// Creates a dictionary that gathers all dafault and active sensors by page id.
        /// Used for deleting out of sequence pages.
        /// </summary>
        /// <returns>Dictionary of Page Ids with default and active sensors.</returns>
        private async Task<Dictionary<int, Tuple<List<OptionalSensors>, List<OptionalSensors>>>> GatherAllDefaultAndActiveSensors()
        {
            // Sensors are looked up by position, one entry per carousel item, so the add page's
            // position gets whatever the profile holds for that id, or nulls.
            var pageIndex = 0;
            var sensorsDictionary = new Dictionary<int, Tuple<List<OptionalSensors>, List<OptionalSensors>>>();
            foreach (var carouselPage in Pages)
            {
                var defaultSensors = await GetDefaultSensorsByPageId(pageIndex);
                var activeSensors = GetActiveSensorsByPageId(pageIndex);
                sensorsDictionary.Add(pageIndex, new Tuple<List<OptionalSensors>, List<OptionalSensors>>(defaultSensors, activeSensors));
                pageIndex++;
            }
            return sensorsDictionary;
        }

        /// <summary>
        /// Update the sensor list
        /// </summary>
        private async Task SensorsUpdated(int pageId)
        {
            // Replaces the edited page's view model with a fresh one at the same position, so the
            // new view model is built from the updated page config.
            IsBusy = true;
            MetricsManager.TrackEvent(eEventCategory.Engine, "Engine Data Page Edited");
            SystemLog.Instance.Info("LiveDataViewModel: User updated sensor data.");

            var page = Pages.FirstOrDefault(x => (x as LiveDataPrimaryViewModel)?.PageId == pageId);
            if (page == null)
            {
                IsBusy = false;
                return;
            }

            // remove page
            var currentIndex = Pages.IndexOf(page);
            // The index is taken before removal so the replacement goes back into the same
            // carousel position.
            page.CleanUp();
            Pages.Remove(page);

            // add new page
            var pageVm = new LiveDataPrimaryViewModel(pageId, _engineId);
            Pages.Insert(currentIndex, pageVm);
            OnPropertyChanged(nameof(Pages));
            _page.RebuildCarousel();
            // Reselects the replaced page, which asks the module to switch only if the page
            // differs from the confirmed page.
            CurrentPage = Pages[currentIndex];

            // update engine / module
            await UpdateModulePageConfig(pageId);
            // Broadcasting is only turned on here, not off first; ToggleBroadcast sends nothing
            // unless the module reports broadcasting as off.
            await ToggleBroadcast(true);
            IsBusy = false;

        }


        /// <summary>
        /// Retrieve default sensors by page id
        /// </summary>
        private async Task<List<OptionalSensors>> GetDefaultSensorsByPageId(int pageId)
        {
            // Returns null when the profile has no pages or none with this id.
            var sensorPages = GetProfileSensorPages();
            List<OptionalSensors> defaultSensors = null;
            if (sensorPages.Count > 0)
            {
                var cSensorPage = sensorPages.FirstOrDefault(p => p.PageId == pageId);
                if (cSensorPage != null)
                {
                    var moduleService = DependencyService.Get<IModuleService>();
                    // When the module holds at least pageId default page items, the defaults are
                    // read from the profile page; otherwise the module is first asked for the
                    // page's default config.
                    if (moduleService.DefaultPageItems.Count >= pageId)
                        defaultSensors = cSensorPage.GetDefaultPageConfig(pageId);
                    else
                    {
                        await moduleService.GetDefaultPageConfig(pageId, 0);
                        // Note: DefaultPageItems might not have been updated yet.
                        await Task.Delay(20);
                        // Reads the profile page after a 20 ms wait, so the result depends on what
                        // the module has filled in by then.
                        defaultSensors = cSensorPage.GetDefaultPageConfig(pageId);
                    }
                }
            }

            return defaultSensors;
        }

        /// <summary>
        /// Retrieve active sensors by page id
        /// </summary>
        private List<OptionalSensors> GetActiveSensorsByPageId(int pageId)
        {
            // Returns the stored active sensors of the profile page with this id, or null when
            // there is none.
            var sensorPages = GetProfileSensorPages();
            List<OptionalSensors> activeSensors = null;
            if (sensorPages.Count > 0)
            {
                var cSensorPage = sensorPages.FirstOrDefault(p => p.PageId == pageId);
                if (cSensorPage != null)
                {
                    activeSensors = cSensorPage.ActiveSensors;
                }
            }

            return activeSensors;
        }

        /// <summary>
        /// Update the engine and module with the new page config
        /// </summary>
        private async Task UpdateModulePageConfig(int pageId)
        {
            // The defaults may involve a module request and a short wait; the active sensors are
            // read from the profile.
            var defaultSensors = await GetDefaultSensorsByPageId(pageId);
            var activeSensors = GetActiveSensorsByPageId(pageId);

            var engineService = DependencyService.Get<IEngineService>();
            var moduleService = DependencyService.Get<IModuleService>();
            
            // The engine config is written first, and the module saves the page config after it.
            await engineService.EditPageChannelConfigs(pageId, defaultSensors, activeSensors);
            
            var sensorPage = GetProfileSensorPages().FirstOrDefault(p => p.PageId == pageId);
            await moduleService.SavePageConfig();
            if (sensorPage != null)
            {
                // Changes only the profile copy read just above; the session keeps its JSON until
                // SetActiveSensors is called.
                sensorPage.DefaultActiveSensors = sensorPage.ActiveSensors;
            }
        }

        /// <summary>
        /// Deserializes a fresh list from the session JSON on every call, so changes to the
        /// returned entries stay local until written back with SetActiveSensors.
        /// </summary>
        private List<SensorPage> GetProfileSensorPages()
        {
            List<SensorPage> profileSensorPages = new List<SensorPage>();
            if (!string.IsNullOrEmpty(DependencyService.Get<IProfileService>()?.CurrentSession?.ActiveSensors))
            {
                try
                {
                    // A missing session, an empty string or a parse error gives an empty list;
                    // parse errors are logged.
                    profileSensorPages = (List<SensorPage>)JsonConvert.DeserializeObject(
                        DependencyService.Get<IProfileService>().CurrentSession.ActiveSensors, typeof(List<SensorPage>));
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("EngineInfoCarouselViewModel constructor failure to parse active sensor [" +
                                             DependencyService.Get<IProfileService>().CurrentSession.ActiveSensors +
                                             "] error: " + ex.Message);
                }
            }

            return profileSensorPages;
        }

        /// <summary>
        /// Update the master list let the module know about new channels
        /// </summary>
        /// <param name="defaultSensors"></param>
        private void DefaultPageConfigComplete(List<OptionalSensors> defaultSensors)
        {
            var sensorPages = GetProfileSensorPages();
            if (sensorPages.Count > 0)
            {
                // Looks up the page the module last confirmed, not the carousel selection.
                var cSensorPage = sensorPages.FirstOrDefault(p => p.PageId == _currentActivePageId);
                if (cSensorPage != null)
                {
                    // Stores a copy so later changes to the message's list do not reach the
                    // profile entry.
                    cSensorPage.DefaultActiveSensors = new List<OptionalSensors>(defaultSensors);
                }
                // Save pageConfig list back to the session profile
                var profileService = DependencyService.Get<IProfileService>();
                if (profileService != null)
                {
                    // Writes the whole page list back to the session, even when no entry matched
                    // the confirmed page.
                    profileService.CurrentSession.SetActiveSensors(JsonConvert.SerializeObject(sensorPages));
                }
            }
        }

        #endregion
    }
}
