// Stand-in for the resource designer that the Android build generates from src/Resources: each
// resource that src/ names, with its number. Icon, connection_title and connection_message keep
// the numbers that the app was built with.
namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
        public static class Drawable
        {
            public const int Icon = 2131165365;
            public const int notification_icon = 2131165400;
        }

        public static class Id
        {
            public const int PrivacyPolicyLink = 2131230720;
            public const int RestorePasswdLink = 2131230721;
            public const int btnSSO = 2131230722;
            public const int button1 = 2131230723;
            public const int checkBox2 = 2131230724;
            public const int goBackToGuid = 2131230725;
            public const int linear = 2131230726;
            public const int restorePassLabel = 2131230727;
            public const int spinner = 2131230728;
            public const int txtPass = 2131230729;
            public const int txtUser = 2131230730;
            public const int valLabel = 2131230731;
            public const int webkit = 2131230732;
        }

        public static class Layout
        {
            public const int FirstPageMultiSignIn = 2131427328;
            public const int activity_main = 2131427329;
            public const int mainbrowserEmployee = 2131427330;
        }

        public static class String
        {
            public const int Cancel = 2131755008;
            public const int added_to_calendar = 2131755009;
            public const int added_to_calendar_empty = 2131755010;
            public const int alronor_app_needs_correct_URL_new = 2131755011;
            public const int alronor_app_needs_correct_URL_new_sub = 2131755012;
            public const int app_inactivityInfoText = 2131755013;
            public const int calendarExceptionText = 2131755014;
            public const int connection_message = 2131755091;
            public const int connection_title = 2131755092;
            public const int file_chooser = 2131755093;
            public const int permissionDenyText = 2131755094;
        }
    }
}
