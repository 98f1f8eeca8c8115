/*
 * Checks what a full app start leaves behind: the services registered with the XLabs resolver, the
 * navigation page renderer set as the window's root view controller, and the route a Logger
 * message takes to trace output. Each test calls TestApp.Start first, because that runs
 * UIApplication.Main and builds the AppDelegate that the assertions read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BraraTor.BL;
using BraraTor.Data;
using BraraTor.iOS.UI.Renderers;
using BraraTor.Logging;
using BraraTor.Platform;
using BraraTor.Telephony;
using BraraTor.UI;
using UIKit;
using Xamarin.Forms.Platform.iOS;
using XLabs.Ioc;
using Xunit;

namespace BraraTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRegistersServicesAndShowsNavigationBarWithProgressView()
        {
            var app = TestApp.Start();

            Assert.NotNull(Resolver.Resolve<IFileSystem>());
            Assert.NotNull(Resolver.Resolve<ISQLite>());
            Assert.NotNull(Resolver.Resolve<IDialogs>());
            Assert.NotNull(Resolver.Resolve<IImageLibrary>());
            Assert.NotNull(Resolver.Resolve<INotification>());
            Assert.NotNull(Resolver.Resolve<IDocumentViewer>());
            Assert.NotNull(Resolver.Resolve<ISaveGallery>());
            Assert.NotNull(Resolver.Resolve<IMiraclePhoneManager>());
            Assert.NotNull(Resolver.Resolve<IAppManager>());
            // The delegate's appController must be the same object as the singleton, so code
            // calling GetInstance elsewhere reaches the controller the delegate set up.
            Assert.Same(AppController.GetInstance(), app.appController);

            var renderer = Assert.IsType<MiracleNavigationPageRenderer>(TestApp.Root);
            Assert.Same(renderer, Xamarin.Forms.Platform.iOS.Platform.GetRenderer(TestApp.MainPage));
            // Single throws when the bar has zero subviews or more than one, so this also checks
            // that the progress view is the bar's only subview.
            var progress = renderer.NavigationBar.Subviews.Single();
            Assert.Equal(UIColor.Yellow, progress.BackgroundColor);
            // A zero width means no progress is drawn right after start.
            Assert.Equal(0, (double)progress.Frame.Width);
            Assert.Contains("UINavigationBar", TestApp.Screen);
        }

        [Fact]
        public void LoggerMessageReachesIOSLogWriterOnDebugOutput()
        {
            TestApp.Start();
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            // The listener catches whatever reaches trace output. The finally block removes it
            // even when a log call throws, so later tests, which run one at a time, don't write
            // into this StringWriter.
            Trace.Listeners.Add(listener);
            try
            {
                var ex = new InvalidOperationException("boom");
                Logger.GetInstance("Sync").error("failed", ex);
                Logger.GetInstance("Sync").warn("slow");
                // Flush pushes anything the listener still holds into the StringWriter before the
                // text is read.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            var text = output.ToString();
            // The expected layout is "[name - Level] message", then ", " and the exception's text,
            // which begins with its type name and message.
            Assert.Contains("[Sync - Error] failed, System.InvalidOperationException: boom", text);
            // The trailing newline shows that warn ends its line.
            Assert.Contains("[Sync - Warn] slow" + Environment.NewLine, text);
        }
    }
}
