/*
 * Drives a Bluetooth device picker: messages from the BLE service fill Devices in order of
 * distance and update IsScanning, while StartScan and StopScan drive the service directly.
 * Choosing a device sets SelectedItem, which raises OnDeviceSelected; the constructor wires that
 * event to OnSelectedItem, which either warns about old module firmware or sets up a profile and
 * session and connects. Nothing is received until SubscribeToBLEMessages has run, which the
 * constructor does, and UnsubscribeFromMessages must be called to stop the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Globalization.Resx;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class ScanForDeviceViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised by the SelectedItem setter with null event args; handlers read the chosen device
        /// from the view model, not from the arguments.
        /// </summary>
        public delegate void DeviceSelectedEvent(object source, EventArgs e);
        public event DeviceSelectedEvent OnDeviceSelected;

        private readonly IBLEService _BLE;
        private bool _connected;
        private int _connectTimeout = 10;
        
        private ObservableCollection<IDeviceInfo> _devices;
        public ObservableCollection<IDeviceInfo> Devices
        {
            get => _devices;
            set
            {
                _devices = value;
                OnPropertyChanged(nameof(Devices));
            }
        }

        private IDeviceInfo _selectedItem;
        public IDeviceInfo SelectedItem
        {
            get => _selectedItem;
            set
            {
                // The event fires for each non-null assignment, and the selection is then reset to
                // null; the nested set hits the null check and returns without firing again.
                _selectedItem = value;
                if(_selectedItem is null)
                    return;
                OnDeviceSelected?.Invoke(this, null);
                SelectedItem = null;
            }
        }
        
        private bool _isScanning;
        public bool IsScanning { 
            get => _isScanning; 
            set
            {
                // Only a real change raises PropertyChanged, so repeated status messages with the
                // same state do not notify the view.
                if(_isScanning != value)
                {
                    _isScanning = value;
                    OnPropertyChanged(nameof(IsScanning));
                }
            } 
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private ICommand _pullCommand;
        public ICommand PullCommand
        {
            get => _pullCommand;
            set
            {
                _pullCommand = value;
                OnPropertyChanged(nameof(PullCommand));
            }
        }

        /// <summary>
        /// Devices whose name equals this value are refused in OnSelectedItem and shown a firmware
        /// alert instead of being connected.
        /// </summary>
        protected string _deviceFilter = "VesselView Mobile";
        
        public ScanForDeviceViewModel()
        {
            _BLE = DependencyService.Get<IBLEService>();
            _devices = new ObservableCollection<IDeviceInfo>();

            PullCommand = new Command(OnPullRefresh);
            // Selection handling runs through the event, so other subscribers to OnDeviceSelected
            // run on the same selection.
            this.OnDeviceSelected += OnSelectedItem;
            
            SubscribeToBLEMessages();
        }

        /// <summary>
        /// Discovery messages carry an IDeviceInfo and state messages carry a status string; each
        /// is passed to its handler below.
        /// </summary>
        public void SubscribeToBLEMessages()
        {
            MessagingCenter.Subscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI,
                (sender, arg) => { UpdateDeviceList(arg); });

            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED,
                (sender, arg) => { UpdateScanStatus(arg); });
        }

        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);
            // The base class then removes its own subscriptions.
            BaseUnsubscribe();
        }

        /// <summary>
        /// Start to look for nearby devices and begin to populate the list.
        /// </summary>
        public async Task StartScan()
        {
            // Does nothing when no BLE service was resolved or Bluetooth is off, so the current
            // list is kept.
            if(_BLE is null || !_BLE.IsBluetoothEnabled) return;

            // The list is emptied first so that discoveries from this scan fill it again in
            // distance order.
            Devices.Clear();
            await _BLE.StartScanning();
        }

        /// <summary>
        /// Stop looking for nearby devices
        /// </summary>
        public void StopScan()
        {
            // Same guard as StartScan; with Bluetooth off no stop call is made.
            if(_BLE is null || !_BLE.IsBluetoothEnabled) return;
            
            _BLE.StopScanning();
        }

        /// <summary>
        /// Async void: it runs on the caller's thread until its first await, which is why the
        /// setter can clear the selection while this method is still waiting on a popup.
        /// </summary>
        private async void OnSelectedItem(object source, EventArgs e)
        {
            if(_selectedItem is null) return;

            // The name is compared exactly, including case, through string.Equals.
            if(_selectedItem.Name.Equals(_deviceFilter))
            {
                //Can't Connect -> Outdated Module
                ModalAlertPage page = new ModalAlertPage(AppResources.ModuleFirmwareOutDate,
                    AppResources.ModuleFirmwareUpdateRequired,
                    AppResources.OK, null);
                await PopupNavigation.Instance.PushAsync(page, true);
                return;
            }
            
            MetricsManager.TrackEvent(eEventCategory.Settings, "Connection Initialized");
            IProfileService profileService = DependencyService.Get<IProfileService>();
            profileService.SetOfflineProfile("");
            // The address is copied here because the selection is set back to null as soon as this
            // method reaches its first await, and the popup callback runs later.
            string mac = _selectedItem.Address;
            // An unknown address first asks the user to name the module; a known one goes straight
            // to a new session.
            if(!profileService.HasExistingDeviceProfile(mac))
            {
                ModalEntryPage page = new ModalEntryPage(AppResources.NameThisModule, AppResources.Name, async (s) =>
                {
                    var factory = DependencyService.Get<IDataObjectFactory>();
                    // The entered name, the cloud user id and the current UTC time in ticks as the
                    // last-modified value make up the new profile.
                    IBoatProfile profile = factory.CreateBoatProfile(mac, s, DependencyService.Get<ICloudService>().UserId, lastModifiedDate:DateTime.Now.ToUniversalTime().Ticks);
                    profileService.AddNewProfile(profile);
                    // Listeners for PROFILE_UPDATED get the new profile before the connection is
                    // started.
                    MessagingCenter.Send(profileService, "PROFILE_UPDATED", profile);
                    _BLE.ConnectToDevice(mac);
                    await Shell.Current.Navigation.PopModalAsync();
                });

                await PopupNavigation.Instance.PushAsync(page, true);
            }
            else
            {
                profileService.StartNewSession(mac);
                _BLE.ConnectToDevice(mac);
                await Shell.Current.Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Updates the Device List with new devices discovered. Also updates the boat name so we can see which ones we already have profiles for.
        /// </summary>
        /// <param name="device"></param>
        private void UpdateDeviceList(IDeviceInfo device)
        {
            // A device arriving without a boat name gets the ModuleName of the first profile
            // stored for its address, or its own advertised name when no profile matches.
            if(string.IsNullOrEmpty(device.ProfileBoatName))
            {
                var repo = DependencyService.Get<IRepositoryHelper>();
                repo.GetAllFromRepository<IBoatProfile>();
                var profile = repo.GetProfilesForModuleId(device.Address).FirstOrDefault();
                device.ProfileBoatName = profile?.ModuleName ?? device.Name;
            }

            if(Devices.Count > 0)
            {
                bool found = false;
                // The list is kept in ascending Distance order: the new device goes in front of
                // the first entry that is farther away. With distances 2, 5, 9, a device at 4 is
                // inserted at index 1; one at 5 lands after the existing 5 because the test is
                // strict; one at 12 matches nothing and is appended below.
                foreach(IDeviceInfo dev in Devices)
                {
                    if(device.Distance < dev.Distance)
                    {
                        int index = Devices.IndexOf(dev);
                        Devices.Insert(index, device);
                        found = true;
                        // Leaving the loop right after Insert stops the foreach from running on
                        // over a collection it has just changed.
                        break;
                    }
                }
                if(!found)
                {
                    Devices.Add(device);                   
                }
            }
            else
            {
                Devices.Add(device);
            }
        }

        /// <summary>
        /// Update the Scanning Status.
        /// </summary>
        /// <param name="bleStatus"></param>
        private void UpdateScanStatus(string bleStatus)
        {
            // Any other status string leaves IsScanning as it is.
            if(bleStatus == "INACTIVE" || bleStatus == "TIMEOUT")
            {
                IsScanning = false;
            }
            if(bleStatus == "SCANNING")
            {
                IsScanning = true;
            }
        }
        
        private void OnPullRefresh()
        {
            // A scan in progress is stopped first, so the pull always starts a fresh scan with a
            // cleared list.
            if(IsScanning)
            {
                StopScan();
            }
            // StartScan is not awaited, so IsRefreshing is cleared as soon as the scan request has
            // begun, not when scanning ends.
            StartScan();
            IsRefreshing = false;
        }
    }
}
