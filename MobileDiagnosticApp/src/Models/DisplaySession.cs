/*
 * Builds a bindable summary of one stored profile session for the profiles landing list. The
 * constructor copies the name, the last-connection time and each engine's runtime, calibration,
 * serial and seen flag from an IProfileSession into notifying properties, formatted with the
 * device culture. It also checks whether the linked boat profile still exists in the repository.
 * The commands then act on the session through its id: resuming broadcasts the id over
 * MessagingCenter and goes home, the fault and run-history commands push per-engine pages, and
 * editing opens a popup that renames the stored session.
 */
using GenericDataAccess;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using Rg.Plugins.Popup.Services;
using System.Globalization;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Models
{
    /// <summary>
    /// Display of Profile Sessions for the Profiles Landing
    /// </summary>
    public class DisplaySession : BasePageViewModel
    {
        #region properties

        /// <summary>
        /// Bound label for the session. The constructor and the rename callback always set it
        /// together with the inherited Title, both from SessionName.
        /// </summary>
        private string _name;
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        /// <summary>
        /// Session key copied from the source at construction. Every command uses it to identify
        /// the session: for the resume message, for the per-engine pages and for the repository
        /// lookup during rename. It stays null when the constructor was given a null session.
        /// </summary>
        private string _id;

        private string _connectionDate;
        public string ConnectionDate
        {
            get => _connectionDate;
            set { _connectionDate = value; OnPropertyChanged(nameof(ConnectionDate)); }
        }

        /// <summary>
        /// The four engine slots repeat the same group of Hours, Cal, Serial and Active properties
        /// for engine numbers 1 to 4. Each is filled once in the constructor from GetEngineInfo(n)
        /// and the matching EngineNSeen flag.
        /// </summary>
        private string _eng1Hours;
        public string Eng1Hours
        {
            get => _eng1Hours;
            set { _eng1Hours = value; OnPropertyChanged(nameof(Eng1Hours)); }
        }

        private string _eng1Cal;
        public string Eng1Cal
        {
            get => _eng1Cal;
            set { _eng1Cal = value; OnPropertyChanged(nameof(Eng1Cal)); }
        }

        private string _eng1Serial;
        public string Eng1Serial
        {
            get => _eng1Serial;
            set { _eng1Serial = value; OnPropertyChanged(nameof(Eng1Serial)); }
        }

        private bool _eng1Active;
        public bool Eng1Active
        {
            get => _eng1Active;
            set { _eng1Active = value; OnPropertyChanged(nameof(Eng1Active)); }
        }

        private string _eng2Hours;
        public string Eng2Hours
        {
            get => _eng2Hours;
            set { _eng2Hours = value; OnPropertyChanged(nameof(Eng2Hours)); }
        }

        private string _eng2Cal;
        public string Eng2Cal
        {
            get => _eng2Cal;
            set { _eng2Cal = value; OnPropertyChanged(nameof(Eng2Cal)); }
        }

        private string _eng2Serial;
        public string Eng2Serial
        {
            get => _eng2Serial;
            set { _eng2Serial = value; OnPropertyChanged(nameof(Eng2Serial)); }
        }

        private bool _eng2Active;
        public bool Eng2Active
        {
            get => _eng2Active;
            set { _eng2Active = value; OnPropertyChanged(nameof(Eng2Active)); }
        }

        private string _eng3Hours;
        public string Eng3Hours
        {
            get => _eng3Hours;
            set { _eng3Hours = value; OnPropertyChanged(nameof(Eng3Hours)); }
        }

        private string _eng3Cal;
        public string Eng3Cal
        {
            get => _eng3Cal;
            set { _eng3Cal = value; OnPropertyChanged(nameof(Eng3Cal)); }
        }

        private string _eng3Serial;
        public string Eng3Serial
        {
            get => _eng3Serial;
            set { _eng3Serial = value; OnPropertyChanged(nameof(Eng3Serial)); }
        }

        private bool _eng3Active;
        public bool Eng3Active
        {
            get => _eng3Active;
            set { _eng3Active = value; OnPropertyChanged(nameof(Eng3Active)); }
        }

        private string _eng4Hours;
        public string Eng4Hours
        {
            get => _eng4Hours;
            set { _eng4Hours = value; OnPropertyChanged(nameof(Eng4Hours)); }
        }

        private string _eng4Cal;
        public string Eng4Cal
        {
            get => _eng4Cal;
            set { _eng4Cal = value; OnPropertyChanged(nameof(Eng4Cal)); }
        }

        private string _eng4Serial;
        public string Eng4Serial
        {
            get => _eng4Serial;
            set { _eng4Serial = value; OnPropertyChanged(nameof(Eng4Serial)); }
        }

        private bool _eng4Active;
        public bool Eng4Active
        {
            get => _eng4Active;
            set { _eng4Active = value; OnPropertyChanged(nameof(Eng4Active)); }
        }

        /// <summary>
        /// Number of engines flagged as seen, from 0 to 4. It is derived in the constructor from
        /// the four Active flags and is not recomputed if one of them changes later.
        /// </summary>
        private int _engineCount;
        public int EngineCount
        {
            get => _engineCount;
            set { _engineCount = value; OnPropertyChanged(nameof(EngineCount)); }
        }

        /// <summary>
        /// True when the session's ProfileId resolved to a stored boat profile at construction
        /// time; it is not checked again afterwards.
        /// </summary>
        private bool _profileExists;
        public bool ProfileExists
        {
            get => _profileExists;
            set { _profileExists = value; OnPropertyChanged(nameof(ProfileExists)); }
        }

        /// <summary>
        /// Copies of the source class data model for passing
        /// information to other pages.
        /// </summary>
        public IProfileSession Source { get; }

        #endregion

        #region Constructor

        public DisplaySession(IProfileSession session):base()
        {
            // A null session leaves every property at its default, including a null Source and
            // _id, and skips the culture and repository lookups.
            if (session == null)
            {
                return;
            }

             _id = session.Id;
            Source = session;

            // The culture from the platform ILocalize service drives both the date text and the
            // number format below, so a device set to a comma-decimal culture shows a comma in the
            // hours.
            var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

            Title = session.SessionName;
            Name = session.SessionName;
            // LastConnection is first converted to local time, then formatted with the culture's
            // general date-and-time pattern.
            ConnectionDate = session.LastConnection.LocalDateTime.ToString(culture);

            var nfi = NumberFormatInfo.GetInstance(culture);

            // All four engine slots are read whether or not they were seen. Each result is
            // dereferenced without a null check, so GetEngineInfo must return an object for every
            // number from 1 to 4.
            IEngineInfo eng1 = session.GetEngineInfo(1);
            IEngineInfo eng2 = session.GetEngineInfo(2);
            IEngineInfo eng3 = session.GetEngineInfo(3);
            IEngineInfo eng4 = session.GetEngineInfo(4);

            // The "0.0" pattern rounds Runtime to one decimal place, followed by a space and the
            // localized hours abbreviation. For example, 12.36 becomes "12.4" in an English
            // culture, or "12,4" in a culture that uses a comma.
            Eng1Hours = eng1.Runtime.ToString("0.0", nfi) + " " + AppResources.HoursAbbreviation;
            Eng2Hours = eng2.Runtime.ToString("0.0", nfi) + " " + AppResources.HoursAbbreviation;
            Eng3Hours = eng3.Runtime.ToString("0.0", nfi) + " " + AppResources.HoursAbbreviation;
            Eng4Hours = eng4.Runtime.ToString("0.0", nfi) + " " + AppResources.HoursAbbreviation;

            Eng1Cal = eng1.CalibrationId;
            Eng2Cal = eng2.CalibrationId;
            Eng3Cal = eng3.CalibrationId;
            Eng4Cal = eng4.CalibrationId;

            Eng1Serial = eng1.SerialNumber;
            Eng2Serial = eng2.SerialNumber;
            Eng3Serial = eng3.SerialNumber;
            Eng4Serial = eng4.SerialNumber;

            Eng1Active = session.Engine1Seen;
            Eng2Active = session.Engine2Seen;
            Eng3Active = session.Engine3Seen;
            Eng4Active = session.Engine4Seen;

            // Each seen flag counts as one. With engines 1 and 2 seen and engines 3 and 4 not,
            // EngineCount is 1 + 1 + 0 + 0 = 2.
            EngineCount = (Eng1Active ? 1 : 0) +
                          (Eng2Active ? 1 : 0) +
                          (Eng3Active ? 1 : 0) +
                          (Eng4Active ? 1 : 0);

            IBoatProfile profile = DependencyService.Get<IRepositoryHelper>().GetByKey<IBoatProfile>(session.ProfileId);
            
            ProfileExists = profile != null;
        }

        #endregion

        #region Commands

        /// <summary>
        /// The property body builds a fresh Command on every read. The session id is published
        /// before navigating to the HOME route. A subscriber receives it only if it subscribes with
        /// DisplaySession as the sender type, string as the argument type and the ResumeSession
        /// message name.
        /// </summary>
        public Command ResumeSessionCommand =>
            new Command(() =>
            {
                MessagingCenter.Send<DisplaySession, string>(this,
                    Messages.ResumeSession,
                    _id);
               
                GoToPageCommand.Execute("//HOME");
            });

        public Command<string> ViewFaultsCommand =>
            new Command<string>(engineId =>
            {
                // The command parameter is the engine number as text, such as "2". int.Parse
                // throws on text that is not an integer, so bindings must pass a numeric string;
                // ViewRunHistCommand below works the same way.
                var page = new FaultsPage(_id, int.Parse(engineId));
                Shell.Current.Navigation.PushAsync(page);
            });

        public Command<string> ViewRunHistCommand =>
             new Command<string>(engineId =>
             {
                 var page = new RunHistPage(_id, int.Parse(engineId));
                 Shell.Current.Navigation.PushAsync(page);
             });

        public Command EditCommand =>
            new Command(() =>
            {
                // The callback receives the entered text s and renames the stored session, fetched
                // again by _id. It then refreshes Title and Name from Source rather than from s.
                ModalEntryPage page = new ModalEntryPage(AppResources.EditName, "", s =>
                {
                    var session = DependencyService.Get<IRepositoryHelper>().GetByKey<IProfileSession>(_id);

                    session.SetSessionName(s);

                    Title = Source.SessionName;
                    Name = Source.SessionName;
                }, Name, null);

                // The command returns once the popup is queued; the rename runs later, whenever
                // the popup invokes its callback.
                PopupNavigation.Instance.PushAsync(page);

            });

        #endregion

        #region Subclasses

        /// <summary>
        /// Message names shared with MessagingCenter subscribers. ResumeSession is the name that
        /// ResumeSessionCommand sends.
        /// </summary>
        public static class Messages
        {
            public static string ResumeSession => "ResumeSession";
        }

        #endregion
    }
}
