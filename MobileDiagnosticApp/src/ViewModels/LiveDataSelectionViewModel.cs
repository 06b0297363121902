/*
 * Lets the user choose which engine sensors appear on one live data page and stores the choices
 * for every page as JSON in the current profile session. The constructor deserializes all pages
 * from that session string. When given page id -1 it creates and registers a new page. It then
 * fills Options with the page's checked sensors first and the remaining candidates unchecked after
 * them. Each tap toggles a sensor, moves it to the border between checked and unchecked items,
 * rebuilds the page's active list in screen order and writes all pages back. Page additions,
 * updates and deletions are announced through MessagingCenter with the page id.
 */
using Microsoft.AppCenter;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Globalization.Resx;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class LiveDataSelectionViewModel : BasePageViewModel
    {
		ObservableCollection<EngineSensorItem> _options;
		string _title;
		string _done;
		/// <summary>
		/// The page being edited. The caller passes -1 to request a new page, and
		/// LoadOptionalSensors replaces it with the id it assigns.
		/// </summary>
		int _pageId;
		IProfileService _profileService;
		/// <summary>
		/// Every page read from the session. The whole list is serialized back on each save, so the
		/// current page's edits are stored only while it is an element of this list.
		/// </summary>
		List<SensorPage> _sensorPages;
		/// <summary>
		/// Refers to an element of _sensorPages, so changing its ActiveSensors changes what
		/// SaveActiveSensors serializes. It is null when no page has the requested id.
		/// </summary>
		SensorPage _currentSensorPage;
		/// <summary>
		/// The checked sensors as first shown, in order; SensorListChanged compares the page
		/// against this snapshot.
		/// </summary>
		List<OptionalSensors> _initialSensors;
		string _initialTitle;
        bool _deleteVisible;
        string _remainingSelectionsText;
        Xamarin.Forms.Color _remainingSelectionsColor;

        public ICommand CheckTapCommand { get; set; }
		public ICommand DeleteCommand { get; set; }
		public ICommand DoneCommand { get; set; }
		public ICommand SaveCommand { get; set; }

		/// <summary>
		/// Set to true once the user confirms deleting this page.
		/// </summary>
		public bool PageDeleted { get; set; }

		public string UserTitle
		{
			get { return _title; }
			set
			{
				_title = value;
				OnPropertyChanged(nameof(UserTitle));
			}
		}

		public string Done
		{
			get { return _done; }
			set { _done = value; OnPropertyChanged(nameof(Done)); }
		}

        public bool DeleteVisible
        {
            get { return _deleteVisible; }
            set { _deleteVisible = value; OnPropertyChanged(nameof(DeleteVisible)); }
        }

        public string RemainingSelectionsText
        {
            get { return _remainingSelectionsText; }
            set { _remainingSelectionsText = value; OnPropertyChanged(nameof(RemainingSelectionsText)); }
        }

        public Xamarin.Forms.Color RemainingSelectionsColor
        {
            get { return _remainingSelectionsColor; }
            set { _remainingSelectionsColor = value; OnPropertyChanged(nameof(RemainingSelectionsColor)); }
        }

		public ObservableCollection<EngineSensorItem> Options
		{
			get { return _options; }
			set
			{
				_options = value;
				OnPropertyChanged(nameof(Options));
			}
		}

		/// <summary>
		/// Loading runs last because LoadOptionalSensors reads the session through the profile
		/// service and may save a new page straight away. The initial "0/7" text is replaced by
		/// SetRemainingSensorCount at the end of loading.
		/// </summary>
		public LiveDataSelectionViewModel(int pageId) : base()
		{
			Done = AppResources.Done;

			CheckTapCommand = new Command(CheckTapExecuted);
			DeleteCommand = new Command(async () => await DeleteExecuted());
			SaveCommand = new Command(async () => await SaveExecuted());
			// Done and Save only close the modal; selections are already stored by each tap.
			DoneCommand = new Command(() => Shell.Current.Navigation.PopModalAsync());

			_pageId = pageId;
			_profileService = DependencyService.Get<IProfileService>();
            RemainingSelectionsText = "0/7";
            RemainingSelectionsColor = Xamarin.Forms.Color.FromHex("#666666");
            LoadOptionalSensors();
        }

		async Task DeleteExecuted()
		{
			// The tap lock stops a double tap from stacking two confirmation popups. It is
			// released once the popup has been pushed, not when the user answers.
			if (this.AcquireTapLock())
			{
				await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Delete,
                                                                            AppResources.DeleteThisPage,
																			AppResources.Yes,
																			async () =>
																			{
                                                                                  // Runs only on Yes. Removing the page before saving
                                                                                  // leaves it out of the serialized list;
                                                                                  // SaveActiveSensors still rewrites the removed
                                                                                  // object's own active list, which is no longer part
                                                                                  // of what is stored.
                                                                                  _sensorPages.Remove(_currentSensorPage);
                                                                                  PageDeleted = true;
                                                                                  SaveActiveSensors(false);

                                                                                  MessagingCenter.Send(this, "ENGINE_SENSOR_PAGE_REMOVED", _pageId);

                                                                                  await Shell.Current.Navigation.PopModalAsync();
                                                                                  MobileDiagnosticApp.Core.AppCenter.MetricsManager.TrackEvent(MobileDiagnosticApp.Core.AppCenter.eEventCategory.Engine, "Engine Sensor Page Deleted");
                                                                            },
																			AppResources.No));

				this.ReleaseTapLock();
			}
		}

		async Task SaveExecuted()
		{
			//NOTE: On iOS need to manually dismiss modal page when using Save button, because not using Shell navigation to handle this since custom button on toolbar
			await Shell.Current.Navigation.PopModalAsync(true);
		}

		void LoadOptionalSensors()
		{
            Options = new ObservableCollection<EngineSensorItem>();

            _sensorPages = new List<SensorPage>();
			_initialSensors = new List<OptionalSensors>();

            bool newPage = (_pageId == -1);

			// With no stored string, or when parsing fails and only the error is logged,
			// _sensorPages stays the empty list created above. The page lookup below then finds
			// nothing unless a new page is being added.
			if (!string.IsNullOrEmpty(_profileService?.CurrentSession?.ActiveSensors))
			{
				try
				{
					_sensorPages = (List<SensorPage>)JsonConvert.DeserializeObject(_profileService.CurrentSession.ActiveSensors,
																				 typeof(List<SensorPage>));
				}
				catch (Exception ex)
				{
					SystemLog.Instance.Error($"EngineInfoPrimaryViewModel constructor failure to parse active sensor [{_profileService.CurrentSession.ActiveSensors}] error: {ex.Message}");
				}
			}

            // A new page takes the id after the highest one; when the highest is already 4 (five
            // pages, ids 0-4) or there are no pages, it takes the lowest id no page uses. Example:
            // ids {0,1,4} give 2.
            if (newPage)
            {
                int max = _sensorPages.Count > 0 ? _sensorPages.Max(x => x.PageId) : -1;
                if (max == 4 || max == -1)
                {
                    //NOTE: At maximum number of pages (5) so just add first available page #
                    _pageId = Enumerable.Range(0, 5).FirstOrDefault(id => _sensorPages.All(x => x.PageId != id));
                }
                else
                {
                    //NOTE: Just add next page number
                    _pageId = max + 1;
                }

                // The new page starts from the module's default layout for its id. That layout is
                // kept in DefaultActiveSensors as a list separate from ActiveSensors.
                SensorPage sensorPage = new SensorPage() { PageId = _pageId, Title = "My Data" };

                List<OptionalSensors> defaultSensorsConfig = sensorPage.GetDefaultPageConfig(_pageId);
                sensorPage.DefaultActiveSensors = new List<OptionalSensors>(defaultSensorsConfig);

                // ActiveSensors is capped at the live data limit, keeping the first entries in
                // their order.
                sensorPage.ActiveSensors.AddRange((defaultSensorsConfig.Count <= Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA) ? defaultSensorsConfig : defaultSensorsConfig.Take(Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA));
				_sensorPages.Add(sensorPage);
				_currentSensorPage = sensorPage;
			}


            // Delete is offered only when at least one other page would remain.
            DeleteVisible = (_sensorPages.Count > 1);


            if (_currentSensorPage == null)
			{
				// For an existing page, an unknown id leaves this null; the error is logged below
				// and every candidate is shown unchecked.
				_currentSensorPage = _sensorPages.FirstOrDefault(x => x.PageId == _pageId);
			}

			// The candidates offered on the page. Each sensor already active on the page is taken
			// out below, so no sensor is listed twice.
			List<OptionalSensors> activeSensorList = new List<OptionalSensors>();

            #region Default Active OptionalSensors & Base Options
            activeSensorList.Add(OptionalSensors.RPM);
            activeSensorList.Add(OptionalSensors.PitotSpeed);
            activeSensorList.Add(OptionalSensors.ThrottlePosition);

            activeSensorList.Add(OptionalSensors.ActualGear);
            activeSensorList.Add(OptionalSensors.StbdCoolantTemperature);
            activeSensorList.Add(OptionalSensors.ManifoldTemp);

            activeSensorList.Add(OptionalSensors.ManifoldPressure);
            activeSensorList.Add(OptionalSensors.FuelFlowTotal);
            activeSensorList.Add(OptionalSensors.ManifoldVacuum);

            activeSensorList.Add(OptionalSensors.PercentLoad);
            activeSensorList.Add(OptionalSensors.TrimPosition);
            activeSensorList.Add(OptionalSensors.SteeringPosition);

            activeSensorList.Add(OptionalSensors.Guardian);
            activeSensorList.Add(OptionalSensors.HornOn);
            activeSensorList.Add(OptionalSensors.EngineState);
            activeSensorList.Add(OptionalSensors.PowerSetPoint);

            activeSensorList.Add(OptionalSensors.GearPressure);
            activeSensorList.Add(OptionalSensors.GearTemperature);
            activeSensorList.Add(OptionalSensors.EngineRunTime);
            activeSensorList.Add(OptionalSensors.BreakInTimeReq);

            activeSensorList.Add(OptionalSensors.AccumBreakInTime);
            activeSensorList.Add(OptionalSensors.FuelLevel2);
            activeSensorList.Add(OptionalSensors.BaroPress);
            activeSensorList.Add(OptionalSensors.OilLevel);
            activeSensorList.Add(OptionalSensors.PortCoolantTemperature);

            activeSensorList.Add(OptionalSensors.BlockPressure);
            activeSensorList.Add(OptionalSensors.StbdEMCT);
            activeSensorList.Add(OptionalSensors.PortEMCT);

            activeSensorList.Add(OptionalSensors.MIL);
            activeSensorList.Add(OptionalSensors.SeaWaterTemp);
            activeSensorList.Add(OptionalSensors.RevLimit);

            activeSensorList.Add(OptionalSensors.Depth);
            activeSensorList.Add(OptionalSensors.SeawaterTemperature);

            activeSensorList.Add(OptionalSensors.FuelPressure);
            activeSensorList.Add(OptionalSensors.FuelLevel1);
            activeSensorList.Add(OptionalSensors.PaddleSpeed);

            activeSensorList.Add(OptionalSensors.EngineRunTimePerm);

            activeSensorList.Add(OptionalSensors.OilPressure);
            activeSensorList.Add(OptionalSensors.OilTemp);

            activeSensorList.Add(OptionalSensors.Battery);
            activeSensorList.Add(OptionalSensors.FuelRemaining);
            #endregion

            if (_currentSensorPage == null)
            {
                SystemLog.Instance.Error($"LiveDataSelectionViewModel.LoadOptionalSensors ERROR: Cannot find specified sensor page with ID [{_pageId}].");
            }
            else
            {
                // Checked items come first, in the page's stored order, and active sensors missing
                // from the candidate list still appear checked. Active sensors past the limit are
                // neither shown checked nor taken out of the candidates. Such a sensor can
                // therefore appear unchecked, and the next save drops it from the page.
                foreach (OptionalSensors sensor in _currentSensorPage.ActiveSensors)
                {
                    if (Options.Count < Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA)
                    {
                        Options.Add(new EngineSensorItem(sensor, true));
                        activeSensorList.Remove(sensor);
                        _initialSensors.Add(sensor);
                    }
                }
            }

			// The remaining candidates follow unchecked, in the order of the list above. A sensor
			// whose item constructor throws ArgumentOutOfRangeException is logged and left out.
			foreach (var sensor in activeSensorList)
			{
                try
                {
                    Options.Add(new EngineSensorItem(sensor, false));
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    SystemLog.Instance.Error($"EngineDataSelectionViewModel.LoadOptionalSensors Msg:{ex.Message}");
                }
            }

            if (newPage)
            {
                //NOTE: We must add and save 'empty' data to profile immediately, if not, when return, it will be added and sent since this is starting from original profile default first Live Data page still.
                SaveActiveSensors(false);

                // The message sent depends on whether every active sensor of the new page comes
                // from its default layout; DefaultSensorListChanged returns true only when some
                // sensor falls outside it.
                if (DefaultSensorListChanged())
                {
                    //NOTE: We are adding default page, so errors if don't compare to default settings when saving
                    MessagingCenter.Send(this, "ENGINE_SENSOR_DEFAULT_PAGE_ADDED", _pageId);
                }
                else
                {
                    MessagingCenter.Send(this, "ENGINE_SENSOR_PAGE_ADDED", _pageId);
                }
            }

            SetRemainingSensorCount();
        }


        /// <summary>
        /// Shows the selected count against the limit, with the shown count capped at the limit.
        /// Example with a limit of 7: 7 active sensors give "7/7" and only checked items stay
        /// enabled, so CheckTapExecuted ignores taps on the rest. 6 active sensors give "6/7" and
        /// every item is enabled.
        /// </summary>
        private void SetRemainingSensorCount()
        {
            int max = Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA;

            // With no current page the count is null, so the text shows only "/" and the limit.
            int? count = (_currentSensorPage?.ActiveSensors.Count ?? 0) < max ? _currentSensorPage?.ActiveSensors.Count : max;

            RemainingSelectionsText = $"{count}/{max}";

            if (count == max)
            {
                foreach (var item in Options)
                {
                    //NOTE: Need to disable other items not already checked so prevent more than 7 live data items
                    item.Enabled = item.Checked;
                }
            }
            else
            {
                foreach (var item in Options)
                {
                    item.Enabled = true;
                }
            }
        }




        /// <summary>
        /// Ignores anything but an enabled EngineSensorItem, which is how the limit set by
        /// SetRemainingSensorCount is enforced.
        /// </summary>
        void CheckTapExecuted(object o)
		{
            if (!(o is EngineSensorItem item) || !item.Enabled)
            {
                return;
            }

			// Taken before toggling. Options keeps checked items ahead of unchecked ones, so the
			// first unchecked item marks where the checked block ends.
			var lastOption = Options.FirstOrDefault(x => x.Checked == false);
			
			item.Checked = !item.Checked;

			// Without a page the check mark still flips, but nothing is recorded, moved or saved.
			if (_currentSensorPage == null)
			{
				return;
			}

			if (item.Checked)
			{
				_currentSensorPage.ActiveSensors.Add(item.Sensor);
			}
			else
			{
				_currentSensorPage.ActiveSensors.Remove(item.Sensor);
				
			}

			// Example with A and B checked in [A, B, C, D]. Tapping D gives index 2; removal
			// leaves [A, B, C] and insertion at 2 gives [A, B, D, C]. Tapping A also gives index
			// 2; removal leaves [B, C, D] and insertion at 1 gives [B, A, C, D], making A the
			// first unchecked item.
			if (lastOption != null)
			{
				//Position item above last option checked
				var index = Options.IndexOf(lastOption);
				Options.Remove(item);
				Options.Insert((item.Checked ? index : (index - 1)), item);
			}
			else
			{
				//Position item just below all other selected options
				Options.Remove(item);
				// Every item was checked before the tap, so the one just unchecked goes to the
				// end, after the checked block.
				Options.Insert(Options.Count, item);
			}

			// Saving on every tap keeps the session string current without sending update
			// messages.
			SaveActiveSensors(false);
        }

		/// <summary>
		/// Rebuilds the page's active list from Options, so its order matches the screen, then
		/// refreshes the counter and enabled states and serializes every page into the session.
		/// Messages go out only when requested. Both update messages are sent when a sensor falls
		/// outside the default layout, only the page update when the list differs from the loaded
		/// one, and none otherwise.
		/// </summary>
		public void SaveActiveSensors(bool sendUpdateMessage)
        {
			//We need to sort list first (as item results won't return back in order checked, rather as blacklisted, active, inactive)
			List<OptionalSensors> sensors = new List<OptionalSensors>();
			var activeSensors = Options.Where(x => x.Checked);

			foreach (var item in activeSensors)
			{
				sensors.Add(item.Sensor);
			}

			_currentSensorPage.ActiveSensors = sensors;

			SetRemainingSensorCount();

			_profileService.CurrentSession.SetActiveSensors(JsonConvert.SerializeObject(_sensorPages));
            if (sendUpdateMessage)
            {
                if (DefaultSensorListChanged())
                {
                    MessagingCenter.Send(this, "ENGINE_SENSOR_DEFAULT_PAGE_UPDATED", _pageId);
                    MessagingCenter.Send(this, "ENGINE_SENSOR_PAGE_UPDATED", _pageId);
                }
                else if (SensorListChanged())
                {
                    MessagingCenter.Send(this, "ENGINE_SENSOR_PAGE_UPDATED", _pageId);
                }
            }
        }

        /// <summary>
        /// Any difference in count or order from the sensors loaded at start counts as a change, so
        /// reordering alone returns true.
        /// </summary>
        private bool SensorListChanged()
        {
            if (_initialSensors.Count != _currentSensorPage.ActiveSensors.Count)
                return true;

            if (!_initialSensors.SequenceEqual(_currentSensorPage.ActiveSensors))
                return true;

            for (int i = 0; i < _initialSensors.Count; i++)
			{
				if (_initialSensors[i] != _currentSensorPage.ActiveSensors[i])
				{
					return true;
				}
			}


			return false;
		}


        /// <summary>
        /// Returns true only when some active sensor is missing from the page's default layout;
        /// removing or reordering sensors keeps it false, and no active sensors gives false.
        /// Example: with defaults RPM, PitotSpeed and MIL, active RPM and MIL give false, while
        /// active RPM and Depth give true.
        /// </summary>
        private bool DefaultSensorListChanged()
        {
            //NOTE: Now default list could be empty (even if page 0) if New Profile from scratch wihthout any default pages!
            List<OptionalSensors> defaultSensorList = _currentSensorPage.DefaultActiveSensors; 
            if (!defaultSensorList.Any())
            {
                defaultSensorList = _currentSensorPage.GetDefaultPageConfig(_currentSensorPage.PageId);
            }

            if (!_currentSensorPage.ActiveSensors.All(defaultSensorList.Contains))
                return true;

            return false;
        }
    }

    /// <summary>
    /// One live data page as stored in the session JSON: its id, its title, the default layout it
    /// was created from and the sensors currently chosen.
    /// </summary>
    public class SensorPage
	{
		public int PageId { get; set; }
		public string Title { get; set; }
		public List<OptionalSensors> DefaultActiveSensors { get; set; }
		public List<OptionalSensors> ActiveSensors { get; set; }

		/// <summary>
		/// Both lists start empty, so a new page, or one deserialized without these fields, has
		/// lists rather than null.
		/// </summary>
		public SensorPage()
		{
			ActiveSensors = new List<OptionalSensors>();
			DefaultActiveSensors = new List<OptionalSensors>();

        }

        /// <summary>
        /// Resolves the default layout for a page id. A non-empty DefaultActiveSensors is returned
        /// as the same list instance; otherwise the module's DefaultPageItems entry for the id is
        /// converted. No module entries at all, or an empty entry for the id, fall back to
        /// AddDefaultPageSensors, while an id beyond the entries yields an empty list.
        /// </summary>
        public List<OptionalSensors> GetDefaultPageConfig(int pageId = 0)
        {

            if (DefaultActiveSensors.Any())
            {
                return DefaultActiveSensors;
            }

            List<OptionalSensors> sensors = new List<OptionalSensors>();

            IModuleService moduleService = DependencyService.Get<IModuleService>();
            if (moduleService.DefaultPageItems == null || !moduleService.DefaultPageItems.Any())
            {
                return AddDefaultPageSensors();
            }

            if (moduleService.DefaultPageItems.Count > pageId)
            {
                List<uint> pageConfig = moduleService.DefaultPageItems[pageId];
                if (!pageConfig.Any())
                {
                    return AddDefaultPageSensors(); ;
                }

                // List.Remove drops only the first match and edits the module service's own list
                // in place, so the stripped entries stay removed for later calls.
                pageConfig.Remove(150); // profile revision
                pageConfig.Remove(10000); // VDS type

                // Each remaining id is cast straight to the enum without checking that it is a
                // defined value, and collection stops at the live data limit. With a limit of 7
                // and ten ids, the first seven are kept.
                foreach (uint item in pageConfig)
                {
                    var sensor = (OptionalSensors)item;
                    sensors.Add(sensor);

                    //Limit for Live Data
                    if (sensors.Count >= Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA)
                        break;
                }
            }

            return sensors;
        }


        /// <summary>
        /// The fallback layout is built as a new list on each call, so changing one result does not
        /// affect another.
        /// </summary>
        public List<OptionalSensors> AddDefaultPageSensors()
        {
            //NOTE: Default 'blanket' section, we need any profiles without default sections to include basic selections
            return new List<OptionalSensors>()
            {
                OptionalSensors.RPM,
                OptionalSensors.PitotSpeed,
                OptionalSensors.MIL
            };
        }
    }
}
