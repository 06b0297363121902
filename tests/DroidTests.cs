using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.StandIn;
using Android.Views;
using MobileDiagnosticApp;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Droid;
using MobileDiagnosticApp.Droid.Device;
using MobileDiagnosticApp.Droid.Renderers;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Views;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xunit;
using AView = Android.Views.View;
using Application = Xamarin.Forms.Application;

// The Android head on the stand-in phone. The phone's storage and the Realm files (under HOME) go to
// a temp folder, and what the phone shows is read from the console: run alone.
[CollectionDefinition("Droid", DisableParallelization = true)]
public class DroidCollection
{
}

[Collection("Droid")]
public class DroidTests : IDisposable
{
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _oldRoot = Phone.Root;
    readonly string _home = Path.Combine(Path.GetTempPath(), "droid-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter _oldOut = Console.Out;
    readonly StringWriter _phone = new StringWriter();

    public DroidTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        Directory.CreateDirectory(_home);
        Environment.SetEnvironmentVariable("HOME", _home);
        Phone.Root = _home;
        Console.SetOut(TextWriter.Synchronized(_phone));
    }

    public void Dispose()
    {
        Console.SetOut(_oldOut);
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Phone.Root = _oldRoot;
        Directory.Delete(_home, true);
    }

    [Fact]
    public void MainActivityStartsTheAppOnAPageOfTheLicenceCheck()
    {
        var activity = Launcher.Start(typeof(MainActivity).Assembly);
        Assert.IsType<MainActivity>(activity);
        Assert.Same(activity, Forms.Context);
        Assert.Same(activity, CrossCurrentActivity.Current.Activity);
        Assert.IsType<App>(Application.Current);

        // OnStart replaces the LOADING page once the licence check has decided: no licence is
        // stored, so the app asks for one.
        var clock = Stopwatch.StartNew();
        while (Application.Current.MainPage.GetType() == typeof(ContentPage) && clock.Elapsed.TotalSeconds < 20)
            Thread.Sleep(50);
        Assert.IsType<RegistrationPage>(Application.Current.MainPage);
        Launcher.Finish(activity);

        // Each platform service is MobileDiagnosticApp.Droid's own class, found through its [assembly: Dependency].
        Assert.IsType<Share_Android>(DependencyService.Get<IShareable>());
        Assert.IsType<NotificationFunctions_Android>(DependencyService.Get<INotify>());
        Assert.IsType<SystemLog_Android>(DependencyService.Get<ISystemLog>());
        Assert.IsType<CrashHelper_Android>(DependencyService.Get<ICrashHelper>());
        Assert.IsType<Methods_Android>(DependencyService.Get<IMethods>());
        Assert.IsType<Device_Android>(DependencyService.Get<IPhoneInfo>());
        Assert.IsType<Localize_Android>(DependencyService.Get<ILocalize>());
    }

    [Fact]
    public void ShareNotificationAndLogReachThePhone()
    {
        new Share_Android().ShareText("Engine 1: fault 599");
        Assert.Contains("start activity: android.intent.action.CHOOSER flags=NewTask android.intent.extra.INTENT={android.intent.action.SEND type=text/plain android.intent.extra.TEXT=Engine 1: fault 599}", _phone.ToString());

        new NotificationFunctions_Android().SendNotification("Engine 2", "Low oil pressure", NotificationId.Eng2Fault);
        Assert.Contains($"notification #2 [{AppResources.NewFault}]: Engine 2 - Low oil pressure", _phone.ToString());

        // The crash report's log is this app's tag only, read back through logcat.
        new SystemLog_Android().Warn("module lost");
        Android.Util.Log.Info("OtherApp", "not ours");
        var log = new CrashHelper_Android().GetSystemLog();
        Assert.Contains("W/MDALog: module lost\n", log);
        Assert.DoesNotContain("OtherApp", log);
    }

    [Fact]
    public void ADropReordersTheListThatTheRendererKeeps()
    {
        var items = new List<string> { "rpm", "oil", "fuel" };
        var renderer = new DragDropListViewRenderer(Android.App.Application.Context);
        renderer.SetElement(new DragDropListView { ItemsSource = items });
        // Each row of the native list: a wrapper holding the cell's view, 50 px tall.
        var rows = new List<ViewGroup>();
        var cells = new List<AView>();
        foreach (var item in items)
        {
            var row = new ViewGroup(renderer.Context);
            var cell = new AView(renderer.Context);
            cell.Layout(0, 0, 100, 50);
            row.AddView(cell);
            renderer.Control.AddView(row);
            rows.Add(row);
            cells.Add(cell);
        }

        // "fuel" dropped on the upper half of the first row goes first.
        new DragListener(cells[0], null).OnDrag(cells[0], new DragEvent(DragAction.Drop, new DragState(rows[2], "fuel"), 10));
        Assert.Equal(new[] { "fuel", "rpm", "oil" }, items);

        // Once the renderer is gone its list is no longer reordered.
        renderer.Dispose();
        new DragListener(cells[0], null).OnDrag(cells[0], new DragEvent(DragAction.Drop, new DragState(rows[2], "oil"), 10));
        Assert.Equal(new[] { "fuel", "rpm", "oil" }, items);
    }

    // Android detaches a view from its window, and the renderer lets its layout handler go.
    class WindowedLabelRender : ExtendedLabelRender
    {
        public void Detach() => OnDetachedFromWindow();
    }

    [Fact]
    public void AnAutoFitLabelFitsItsTextUntilDetachedAndItsRendererIsTornDown()
    {
        var label = new ExtendedLabel { Text = "2400", FontSize = 40, ResizeTextMaxLines = 1 };
        var renderer = new WindowedLabelRender();
        renderer.SetElement(label);
        label.Text = "2450";
        label.TextColor = Color.Red;
        renderer.Control.Layout(0, 0, 60, 20);
        var fitted = renderer.Control.TextSize;
        Assert.InRange(fitted, 1, 30);

        renderer.Detach();
        renderer.Control.Layout(0, 0, 300, 100);
        Assert.Equal(fitted, renderer.Control.TextSize);
        renderer.SetElement(null);
    }
}
