/*
 * Drives a StorageIcon end to end against a PublisherService hosted in this process. A shared
 * fixture points the preferences at a fresh temporary folder and opens the service once for the
 * Desktop collection. Each test resets the service's server bit and state, deletes the settings
 * file and starts the tray. It then pushes events or clicks menu items and pumps messages until
 * the tray's private state, read by reflection, shows the expected result. After each test the
 * tray is stopped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using IAStorCommon;
using IAStorDataMgrSvc;
using IAStorDataMgrSvcInterfaces;
using IAStorUtil;
using IAStorUtil.Preferences;
using Xunit;

namespace IAStorIcon.Tests
{
    /// <summary>
    /// Every class marked Collection("Desktop") gets this one fixture, and xUnit runs those classes
    /// one at a time. They share one service, one preferences folder and the static state of
    /// StorageIcon.
    /// </summary>
    [CollectionDefinition("Desktop")]
    public class DesktopCollection : ICollectionFixture<DesktopFixture>
    {
    }

    /// <summary>
    /// Keeps the preferences in a folder of their own and hosts the stand-in service where
    /// App.config points, as the program finds them.
    /// </summary>
    public class DesktopFixture : IDisposable
    {
        /// <summary>
        /// Public, so test classes can reach the service through the injected fixture.
        /// </summary>
        public readonly PublisherService Service = new PublisherService();
        private readonly ServiceHost mHost;

        public DesktopFixture()
        {
            // Mono resolves ApplicationData from XDG_CONFIG_HOME, so the settings and debug log
            // land under a new random temp folder. This must happen before anything asks for
            // PathToUserFile.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // Open binds the fixed address and the inner port, so a second host could not start.
            // This is why a single fixture holds the service.
            mHost = Service.Open();
        }

        public void Dispose()
        {
            // Closing the host also stops the relay listener through its Closed handler.
            mHost.Close();
        }
    }

    [Collection("Desktop")]
    public class StorageIconTests : IDisposable
    {
        private readonly PublisherService mService;
        private StorageIcon mTray;

        /// <summary>
        /// xUnit builds this class anew for each test. The reset undoes whatever ServerBit or state
        /// an earlier test set, and with no settings file every preference reads as true.
        /// </summary>
        public StorageIconTests(DesktopFixture fixture)
        {
            mService = fixture.Service;
            mService.ServerBit = false;
            mService.SystemState = SystemStateType.Normal;
            File.Delete(SettingsFile);
        }

        public void Dispose()
        {
            // Stopping here lets the next test start a tray of its own.
            mTray.Stop();
        }

        private static string SettingsFile
        {
            get { return Path.Combine(SystemPreferencesBuilder.PathToUserFile, "NAISettings.xml"); }
        }

        private static object Field(object owner, string name)
        {
            // Static is included, so the same helper reads static fields such as
            // mTryingSubscription, mServerProxy and the state icons when passed a null owner.
            return typeof(StorageIcon).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
        }

        private NotifyIcon TrayIcon
        {
            get { return (NotifyIcon)Field(mTray, "mIcon"); }
        }

        private BalloonQueue Queue
        {
            get { return (BalloonQueue)Field(mTray, "mBalloonQueue"); }
        }

        private static Icon StateIcon(string name)
        {
            // The state icons are static instances, which lets Assert.Same tell which one the tray
            // shows.
            return (Icon)Field(null, name);
        }

        /// <summary>
        /// Pumps this thread's messages, as Application.Run would, until the condition holds.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            // The 30-second deadline turns a hang into a failed assertion.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                // DoEvents runs the queued messages, so work the tray hands to this thread, such
                // as balloons and icon changes, happens during the wait.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Starts the tray as Program.Main does and waits until it has subscribed and asked for
        /// the platform and the state.
        /// </summary>
        private void StartTray()
        {
            // Subscribe adds one entry per session. The count rising, with no subscription attempt
            // pending, shows that the connection has finished.
            int subscribers = mService.SubscriberCount;
            mTray = new StorageIcon();
            mTray.Start();
            WaitFor(() => mService.SubscriberCount > subscribers && !(bool)Field(null, "mTryingSubscription"));
        }

        private static ServiceMessageEventArgs VolumeAdded(string volume, EventSeverity severity)
        {
            ServiceMessageEventArgs e = new ServiceMessageEventArgs { EventType = StorageEventType.VRAdded, Severity = severity };
            e.VolumeEvent.VolumeName = volume;
            return e;
        }

        [Fact]
        public void ConnectShowsTheServerTitleWhenTheServiceRunsOnAServer()
        {
            mService.ServerBit = true;
            StartTray();
            // With the server bit set, both the tooltip and the menu title gain " (server)".
            Assert.Equal("Storage Manager (server)", TrayIcon.Text);
            Assert.Equal("Storage Manager (server)", ((ToolStripLabel)Field(mTray, "mMenuTitle")).Text);

            // Closed and Faulted come back to back when the link drops: one reconnect, not two.
            int subscribers = mService.SubscriberCount;
            // The first call starts a reconnect and sets mTryingSubscription at once. The second
            // call, made while it is still set, must start no other attempt, so the count rises by
            // exactly one.
            MethodInfo lost = typeof(StorageIcon).GetMethod("Channel_ClosedOrFaulted", BindingFlags.NonPublic | BindingFlags.Instance);
            lost.Invoke(mTray, new object[] { null, EventArgs.Empty });
            Assert.True((bool)Field(null, "mTryingSubscription"));
            lost.Invoke(mTray, new object[] { null, EventArgs.Empty });
            WaitFor(() => !(bool)Field(null, "mTryingSubscription"));
            Assert.Equal(subscribers + 1, mService.SubscriberCount);
        }

        [Fact]
        public void LogOnStateSetsTheIconAndPostsItsBalloon()
        {
            // Set before starting because the tray asks for the state only as it connects. This
            // state is expected to post its log-on balloon and show mNoServiceWarningIcon.
            mService.SystemState = SystemStateType.SerialATAOpROMNotPresent;
            StartTray();
            WaitFor(() => BalloonQueueTests.Current(Queue) != null);
            Assert.Equal("The SATA option ROM is not present.", BalloonQueueTests.Current(Queue).Description);
            Assert.Same(StateIcon("mNoServiceWarningIcon"), TrayIcon.Icon);
        }

        [Fact]
        public void PushedEventsPostABalloonOrSetTheIconAndTooltip()
        {
            StartTray();
            // Not direct-attached, with controller and enclosure left at zero, so the text reads
            // "Controller 0, Enclosure 0, Slot 3". The title is the platform string because the
            // server bit is false.
            ServiceMessageEventArgs inserted = new ServiceMessageEventArgs { EventType = StorageEventType.Insert };
            inserted.DiskEvent.Type = DiskType.SATA;
            inserted.DiskEvent.Slot = 3;
            mService.Publish(inserted);
            WaitFor(() => BalloonQueueTests.Current(Queue) != null);
            Assert.Equal("Storage Manager", BalloonQueueTests.Current(Queue).Title);
            Assert.Equal("Connected: SATA disk at Controller 0, Enclosure 0, Slot 3.", BalloonQueueTests.Current(Queue).Description);
            // Mono shows a balloon only when it is made on the thread that runs the message loop.
            Assert.False(BalloonQueueTests.ShownBalloon().InvokeRequired);

            // An event that carries only a state: the tooltip is VRDegraded's description
            // formatted with Vol0, and CriticalStorage shows mErrorIcon.
            ServiceMessageEventArgs degraded = new ServiceMessageEventArgs();
            degraded.SystemEvent.SystemState = SystemStateType.CriticalStorage;
            degraded.SystemEvent.EventDescription = StorageEventType.VRDegraded;
            degraded.SystemEvent.EventArguments = new[] { "Vol0" };
            mService.Publish(degraded);
            WaitFor(() => TrayIcon.Text == "Volume Vol0 is degraded.");
            Assert.Same(StateIcon("mErrorIcon"), TrayIcon.Icon);

            // "Connected: {0} at {1}." given one argument falls back to the title too.
            ServiceMessageEventArgs mismatched = new ServiceMessageEventArgs();
            // NonCriticalStorage shows mWarningIcon. The wait is on the icon because the text is
            // expected to fall back.
            mismatched.SystemEvent.SystemState = SystemStateType.NonCriticalStorage;
            mismatched.SystemEvent.EventDescription = StorageEventType.Insert;
            mismatched.SystemEvent.EventArguments = new[] { "Disk0" };
            mService.Publish(mismatched);
            WaitFor(() => TrayIcon.Icon == StateIcon("mWarningIcon"));
            Assert.Equal("Storage Manager", TrayIcon.Text);
            // The degraded text is restored so that the next fallback shows up as a change.
            mService.Publish(degraded);
            WaitFor(() => TrayIcon.Text == "Volume Vol0 is degraded.");

            degraded.SystemEvent.SystemState = SystemStateType.StorageBusy;
            // Formatted, this text is 7 + 60 + 13 = 80 characters long. The tooltip is expected to
            // keep the platform title instead, while StorageBusy switches the icon to mBusyIcon.
            degraded.SystemEvent.EventArguments = new[] { new string('x', 60) };
            mService.Publish(degraded);
            WaitFor(() => TrayIcon.Icon == StateIcon("mBusyIcon"));
            Assert.Equal("Storage Manager", TrayIcon.Text);
        }

        [Fact]
        public void EventsPushedTogetherShowOneAfterAnother()
        {
            StartTray();
            // Pushed back to back: the first is shown at once and the other two wait in the queue.
            for (int i = 0; i < 3; i++)
                mService.Publish(VolumeAdded("Vol" + i, EventSeverity.Info));
            WaitFor(() => BalloonQueueTests.Waiting(Queue).Length == 2);
            Assert.Equal("Volume Vol0 was added.", BalloonQueueTests.Current(Queue).Description);
        }

        [Fact]
        public void UntickedShowInfoStopsInfoBalloonsIsSavedAndEditsAreFollowed()
        {
            // The click writes the settings file, so reading it again gives ShowInfo false.
            StartTray();
            ((ToolStripMenuItem)Field(mTray, "mMenuShowInfo")).PerformClick();
            Assert.False(TrayIconSettings.Create().ShowInfo);

            // The Info event is dropped. The Warning one finds the queue empty and is shown first.
            mService.Publish(VolumeAdded("Vol0", EventSeverity.Info));
            mService.Publish(VolumeAdded("Vol1", EventSeverity.Warning));
            WaitFor(() => BalloonQueueTests.Current(Queue) != null);
            Assert.Equal("Volume Vol1 was added.", BalloonQueueTests.Current(Queue).Description);

            // Edited behind the tray's back: ShowIcon false hides the icon and ShowWarning false
            // unticks its item. ShowInfo, missing from the file, reads as true and is ticked
            // again.
            File.WriteAllText(SettingsFile, "<TrayIconSettings><ShowWarning>false</ShowWarning><ShowIcon>false</ShowIcon></TrayIconSettings>");
            WaitFor(() => !TrayIcon.Visible);
            Assert.False(((ToolStripMenuItem)Field(mTray, "mMenuShowWarning")).Checked);
            Assert.True(((ToolStripMenuItem)Field(mTray, "mMenuShowInfo")).Checked);
        }

        [Fact]
        public void TheDebugCloseItemUnsubscribesAndRemovesTheIcon()
        {
            StartTray();
            int subscribers = mService.SubscriberCount;
            // The close item must be in the context menu. Clicking it removes this tray's
            // subscription and hides the icon.
            ToolStripMenuItem close = (ToolStripMenuItem)Field(mTray, "mMenuCloseIcon");
            Assert.Contains(close, ((ContextMenuStrip)Field(mTray, "mMenu")).Items.Cast<ToolStripItem>());
            close.PerformClick();
            Assert.Equal(subscribers - 1, mService.SubscriberCount);
            Assert.False(TrayIcon.Visible);

            // Dispose after the link is gone ends without an error.
            ((ClientBase<IPublisher>)Field(null, "mServerProxy")).Abort();
            mTray.Dispose();
        }
    }
}
