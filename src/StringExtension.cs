using Android.Runtime;

namespace elraLor
{

    public static class StringExtension
    {
        /// <summary>
        /// Looks a string resource id up through the application context.
        /// </summary>
        public static string GetString(this int resourceId)
        {
            return Android.App.Application.Context.GetString(resourceId);
        }
    }
}
