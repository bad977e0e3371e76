/*
 * Android application class that logs launch and termination to the console and, when terminating,
 * calls Dispose on quanerel.Core.MobileApp.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace quanerel.norreVan
{
    [Application]
    public class quanerelApplication : Application
    {
        /// <summary>
        /// The runtime uses this constructor to wrap the existing Java application object.
        /// </summary>
        public quanerelApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            Console.WriteLine("Application Launched");
            base.OnCreate();
        }

        public override void OnTerminate()
        {
            Console.WriteLine("Application Terminating");
            base.OnTerminate();

            // Runs last, after the base handler.
            quanerel.Core.MobileApp.Dispose();
        }
    }
}
