/*
 * Android application entry point that builds the MAUI app through MauiProgram.CreateMauiApp. The
 * IntPtr constructor lets the runtime wrap the Java-side application object.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace elraLor
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    }
}
