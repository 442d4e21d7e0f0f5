using Android.App;
using Android.Content;

namespace elraLor.Service
{
    public static class DialogHandler
    {
        public static void CreateDialog(Context c, string title = "", string message = "")
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(c, 16974551);
            builder.SetIcon(2131165365);
            builder.SetTitle(title);

            builder.SetMessage(message);
            builder.SetCancelable(true);
            builder.SetPositiveButton("OK", (a, e) =>
            {
                builder.Dispose();
            });

            builder.Show();
        }
        public static void ShowPushDialog(Context c, string head, string body)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(c, 16974551);
            builder.SetTitle(head);
            builder.SetIcon(2131165365);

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
            AlertDialog.Builder builder = new AlertDialog.Builder(c, 16974551);
            builder.SetIcon(2131165365);
            builder.SetTitle(2131755092);

            builder.SetMessage(2131755091);
            builder.SetCancelable(true);
            builder.SetPositiveButton("OK", (a, e) =>
            {
                builder.Dispose();
            });

            builder.Show();
        }

    }
}
