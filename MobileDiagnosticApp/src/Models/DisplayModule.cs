/*
 * Presents a stored boat profile as a bindable item by keeping the source profile and copying its
 * module name, module id and last connection time when the item is built. Each setter raises a
 * property-change notification so bound views refresh.
 */
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Models;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Models
{
    public class DisplayModule : BaseViewModel
    {
        public DisplayModule(IBoatProfile source)
        {
            Source = source;
            _id = source.Id;
            ModuleName = source.ModuleName;
            ModuleId = source.ModuleId;
            var culture = DependencyService.Get<Globalization.ILocalize>().GetCurrentCultureInfo();
            // The time is converted to local time and formatted once with the current culture, so
            // a later culture change does not update the stored string.
            LastConnectionDate = source.LastConnection.LocalDateTime.ToString(culture);
        }

        /// <summary>
        /// This keeps the full profile reachable behind the few copied display fields.
        /// </summary>
        public IBoatProfile Source { get; }

        private string _id;

        private string _moduleName;
        public string ModuleName
        {
            get
            {
                return _moduleName;
            }

            set
            {
                _moduleName = value;
                OnPropertyChanged(nameof(ModuleName));
            }
        }

        private string _moduleId;
        public string ModuleId
        {
            get
            {
                return _moduleId;
            }

            set
            {
                _moduleId = value;
                OnPropertyChanged(nameof(ModuleId));
            }
        }

        private string _lastConnectionDate;
        public string LastConnectionDate
        {
            get
            {
                return _lastConnectionDate;
            }

            set
            {
                _lastConnectionDate = value;
                OnPropertyChanged(nameof(LastConnectionDate));
            }
        }
    }
}
