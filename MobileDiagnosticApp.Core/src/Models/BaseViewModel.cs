using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Core.Models
{
    /// <summary>
    /// Base of the app's view models: property change notification, navigation by Shell route,
    /// the tap lock, and the connection badge (CANBackgroundColor) that follows the shared
    /// ConnectionStatus.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, ITapLock
    {
        const string ConnectionStatusChangedMessage = "ConnectionStatusChanged";
        static readonly object StatusSender = new object();
        static ConnectionStatus _connectionStatus;

        bool _isBusy;
        string _title;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// engineId names the engine a page shows; the badge follows the whole connection, so it
        /// is not kept here.
        /// </summary>
        public BaseViewModel(int? engineId = null)
        {
            MessagingCenter.Subscribe<object, ConnectionStatus>(this, ConnectionStatusChangedMessage,
                (sender, status) => OnPropertyChanged(nameof(CANBackgroundColor)));
        }

        /// <summary>
        /// The module connection state shared by every view model; HomeViewModel keeps it current.
        /// </summary>
        public static ConnectionStatus ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                _connectionStatus = value;
                MessagingCenter.Send(StatusSender, ConnectionStatusChangedMessage, value);
            }
        }

        public TapLockVars TapLockVars { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Gray when disconnected, orange while connected without engine data, green when fully
        /// connected.
        /// </summary>
        public Color CANBackgroundColor
        {
            get
            {
                switch (ConnectionStatus)
                {
                    case ConnectionStatus.ConnectedComplete:
                        return Color.FromHex("#0C9648");
                    case ConnectionStatus.ConnectedNoEngine:
                        return Color.FromRgb(255, 165, 0);
                    default:
                        return Color.FromHex("#808080");
                }
            }
        }

        /// <summary>
        /// Does nothing here; page view models give the badge its tap action.
        /// </summary>
        public virtual ICommand CanIconTapCommand => new Command(() => { });

        /// <summary>
        /// Takes a Shell route, e.g. "//HOME".
        /// </summary>
        public ICommand GoToPageCommand => new Command<string>(async route => await Shell.Current.GoToAsync(route));

        public static string GetEngineNameById(int engineId)
        {
            switch (engineId)
            {
                case 1:
                    return AppResources.STBDEngine;
                case 2:
                    return AppResources.PORTEngine;
                case 3:
                    return AppResources.STBDInnerEngine;
                case 4:
                    return AppResources.PORTInnerEngine;
                default:
                    return AppResources.Unknown;
            }
        }

        /// <summary>
        /// Overridden by view models that subscribe to messages; they call BaseUnsubscribe too.
        /// </summary>
        public virtual void UnsubscribeFromMessages()
        {
            BaseUnsubscribe();
        }

        protected void BaseUnsubscribe()
        {
            MessagingCenter.Unsubscribe<object, ConnectionStatus>(this, ConnectionStatusChangedMessage);
        }

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
