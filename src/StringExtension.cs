using Android.Runtime;

namespace elraLor
{

    public static class StringExtension
    {
        /// <summary>
        /// Takes a string resource id, despite the parameter name, and looks it up through the
        /// application context.
        /// </summary>
        public static string TT(this int str)
        {
            return Android.App.Application.Context.GetString(str);
        }
    }
}
