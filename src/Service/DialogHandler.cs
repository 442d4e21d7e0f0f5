/*
 * Builds and shows Android alert dialogs that use the Material alert theme, the app icon, one OK
 * button and tap-outside dismissal. CreateDialog and ShowPushDialog take the title and text from
 * the caller, while ShowConnectionDialog reads both from string resources. Each call creates a new
 * builder on the given Context and shows the dialog at once, so that Context must be able to host
 * a dialog.
 */
using Android.App;
using Android.Content;

namespace elraLor.Service
{
    public static class DialogHandler
    {
        public static void CreateDialog(Context c, string title = "", string message = "")
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(c, Android.Resource.Style.ThemeOverlayMaterialDialogAlert);
            builder.SetIcon(Resource.Drawable.Icon);
            builder.SetTitle(title);

            builder.SetMessage(message);
            builder.SetCancelable(true);
            builder.SetPositiveButton("OK", (a, e) =>
            {
                // Pressing OK disposes the builder, and the button's standard behavior closes the
                // dialog.
                builder.Dispose();
            });

            builder.Show();
        }
        public static void ShowPushDialog(Context c, string head, string body)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(c, Android.Resource.Style.ThemeOverlayMaterialDialogAlert);
            builder.SetTitle(head);
            builder.SetIcon(Resource.Drawable.Icon);

            builder.SetMessage(body);
            builder.SetCancelable(true);
            builder.SetPositiveButton("OK", (a, e) =>
            {
                builder.Dispose();
            });

            builder.Show();
        }
        public static void ShowConnectionDialog(Context c)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(c, Android.Resource.Style.ThemeOverlayMaterialDialogAlert);
            builder.SetIcon(Resource.Drawable.Icon);
            builder.SetTitle(Resource.String.connection_title);

            builder.SetMessage(Resource.String.connection_message);
            builder.SetCancelable(true);
            builder.SetPositiveButton("OK", (a, e) =>
            {
                builder.Dispose();
            });

            builder.Show();
        }

    }
}
