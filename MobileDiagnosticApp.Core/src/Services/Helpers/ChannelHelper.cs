namespace MobileDiagnosticApp.Core.Services.Helpers
{
    using MobileDiagnosticApp.Core.Contracts;
    using MobileDiagnosticApp.Core.Models.BLE;
    using MobileDiagnosticApp.Core.Models.Engine;
    using MobileDiagnosticApp.Core.Models.Enums;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// Configures the module's data channels: each channel's 6 config bytes (ChannelConfigBuilder)
    /// go to its characteristic of the Engine Data Service, one channel at a time.
    /// </summary>
    public class ChannelHelper
    {
        #region events

        public delegate void DataChannelNotifiedHandler(object sender, DataChannelEventArgs e);

        /// <summary>
        /// Raised for each channel the module acknowledged.
        /// </summary>
        public event DataChannelNotifiedHandler DataChannelNotified;

        public event EventHandler DataChannelSetupCompleted;

        /// <summary>
        /// Raised when a channel was not acknowledged after three tries; setup stops there.
        /// </summary>
        public event EventHandler ErrorInChannelSetup;

        #endregion

        /// <summary>
        /// Engines in the config's engine mask, as EngineService builds the channel bytes.
        /// </summary>
        private const int ENGINE_COUNT = 4;

        private readonly List<BLECharacteristicInfo> _channels;
        private readonly List<ChannelConfigInfo> _configChannels;
        private IBLEService _BLE;

        private BLECharacteristicInfo _currentChannel;
        private bool _didWrite = false;
        private TaskCompletionSource<bool> _channelWritten;
        private int _run = 0;

        public ChannelHelper(List<BLECharacteristicInfo> channels, List<ChannelConfigInfo> configChannels)
        {
            // channels[i] carries the characteristic and config bytes of configChannels[i].
            _channels = channels;
            _configChannels = configChannels;

            _BLE = DependencyService.Get<IBLEService>();
        }

        /// <summary>
        /// Enables notification on each channel's characteristic and writes its config once the
        /// descriptor write is acknowledged; the next channel starts when the config write is
        /// acknowledged. A second call (EngineService may ask again while a setup runs) takes over
        /// from the first, which then stops without raising anything.
        /// </summary>
        public async Task SetupDataChannels()
        {
            var run = ++_run;
            foreach (var channel in _channels)
            {
                var written = await WriteChannelConfig(channel, run);
                if (run != _run)
                {
                    return;
                }

                if (!written)
                {
                    SystemLog.Instance.Error($"ChannelHelper: channel {channel.ID} {channel.Name} was not configured.");
                    ErrorInChannelSetup?.Invoke(this, EventArgs.Empty);
                    return;
                }

                DataChannelNotified?.Invoke(this, new DataChannelEventArgs { ChannelName = channel.Name });
            }

            DataChannelSetupCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rewrites the current page's channels: the sensors leaving the page get a config with no
        /// engine (BuildZeroConfigBytes), the page's new sensors their full config. Notification is
        /// already on from SetupDataChannels, so each config is written directly, 100 ms apart.
        /// </summary>
        public async Task OverwriteChannelConfigs(List<OptionalSensors> currChannels, List<OptionalSensors> overwriteChannels)
        {
            currChannels = currChannels ?? new List<OptionalSensors>();
            overwriteChannels = overwriteChannels ?? new List<OptionalSensors>();

            foreach (var sensor in currChannels.Except(overwriteChannels))
            {
                await WriteSensorConfig(sensor, ChannelConfigBuilder.BuildZeroConfigBytes);
            }

            foreach (var sensor in overwriteChannels)
            {
                await WriteSensorConfig(sensor, ChannelConfigBuilder.BuildConfigBytes);
            }

            MessagingCenter.Send(this, "ENGINE_DEFAULT_PAGE_CONFIGURED", overwriteChannels);
        }

        public void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            if (_currentChannel == null || !string.Equals(bcd.UUID, _currentChannel.CharacteristicUUID))
            {
                return;
            }

            // The config is written only after notification is set, so no data is missed. The
            // flag is set first, as the acknowledgement may arrive before the call returns.
            _didWrite = true;
            _BLE.WriteCharacteristic(_currentChannel);
        }

        public void OnCharacteristicWrite(BLECharacteristicData bcd)
        {
            if (_currentChannel == null || !string.Equals(bcd.UUID, _currentChannel.CharacteristicUUID))
            {
                return;
            }

            // Acknowledgements that arrive before our write are ignored.
            if (_didWrite)
            {
                _didWrite = false;
                _channelWritten?.TrySetResult(true);
            }
        }

        private async Task<bool> WriteChannelConfig(BLECharacteristicInfo channel, int run)
        {
            // Three tries of 3 seconds each, as the CAN and user var helpers.
            for (var tryCount = 0; tryCount < 3 && run == _run; tryCount++)
            {
                var written = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _didWrite = false;
                _channelWritten = written;
                _currentChannel = channel;

                _BLE.SetCharacteristicNotification(channel, false);

                if (await Task.WhenAny(written.Task, Task.Delay(3000)) == written.Task)
                {
                    return true;
                }

                SystemLog.Instance.Info($"***TIMEOUT*** RETRYING ++ ***{channel.Name}***");
            }

            return false;
        }

        private async Task WriteSensorConfig(OptionalSensors sensor, Func<ChannelConfigInfo, int, byte[]> build)
        {
            var config = _configChannels.FirstOrDefault(c => c.UniversalId == (ushort)sensor);
            var channel = _channels.FirstOrDefault(c => c.ID == (uint)sensor);

            if (config == null || channel == null)
            {
                SystemLog.Instance.Info($"ChannelHelper: {sensor} is not a configured channel.");
                return;
            }

            var bci = new BLECharacteristicInfo
            {
                ID = channel.ID,
                Name = channel.Name,
                ServiceUUID = channel.ServiceUUID,
                CharacteristicUUID = channel.CharacteristicUUID,
                DescriptorUUID = channel.DescriptorUUID,
                Data = build(config, ENGINE_COUNT)
            };

            _BLE.WriteCharacteristic(bci);
            await Task.Delay(100);
        }
    }
}
