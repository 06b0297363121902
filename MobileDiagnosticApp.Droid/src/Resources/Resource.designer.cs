// The resource ids that aapt generates from Resources/ on a real build, written out for the
// resources this app ships.
namespace MobileDiagnosticApp.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int drop_target_effect = 0x7f020000;
            public const int drop_target_effect_reverse = 0x7f020001;
            public const int mdclogonotification_foreground = 0x7f020002;
        }

        public partial class Xml
        {
            public const int file_paths = 0x7f030000;
        }
    }
}
