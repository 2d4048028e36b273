/*
 * Checks how storage events become balloon text, titles and severities, how a severity picks the
 * balloon icon, and how BalloonQueue shows balloons one at a time. The factory tests share Event,
 * which gives every event the volume Vol0 with 7 verify errors. The queue test reads the queue's
 * private fields by reflection and closes balloon windows it finds among the open forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IAStorCommon;
using IAStorDataMgrSvcInterfaces;
using IAStorUtil;
using Xunit;

namespace IAStorIcon.Tests
{
    public class BalloonInfoFactoryTests
    {
        /// <summary>
        /// Passed as the fallback text, so several assertions expect exactly this string back.
        /// </summary>
        const string Platform = "Storage Manager";

        /// <summary>
        /// Volume fields are always filled, so any volume string has its values. The disk and
        /// enclosure fields keep their defaults: Unknown types and zero numbers.
        /// </summary>
        static ServiceMessageEventArgs Event(StorageEventType type)
        {
            ServiceMessageEventArgs e = new ServiceMessageEventArgs { EventType = type };
            e.VolumeEvent.VolumeName = "Vol0";
            e.VolumeEvent.VerifyErrors = 7;
            return e;
        }

        [Fact]
        public void InsertedDiskIsLocatedByEnclosureByPortOnScuOrByPhy()
        {
            ServiceMessageEventArgs e = Event(StorageEventType.Insert);
            e.DiskEvent.Type = DiskType.SATA;
            e.DiskEvent.ParentController = 0;
            e.DiskEvent.Enclosure = 1;
            e.DiskEvent.Slot = 3;
            // A disk that is not direct-attached is placed by controller, enclosure and slot.
            Assert.Equal("Connected: SATA disk at Controller 0, Enclosure 1, Slot 3.", BalloonInfoFactory.GetBalloonEvent(e, Platform));

            // These settings carry into the next case, so the Phy case below is still
            // direct-attached, but on a controller that is not SCU.
            e.DiskEvent.Type = DiskType.ATA;
            e.DiskEvent.DirectAttached = true;
            e.DiskEvent.ParentControllerType = ControllerType.SCU;
            e.DiskEvent.Port = 2;
            Assert.Equal("Connected: ATA disk at Controller 0, Port 2.", BalloonInfoFactory.GetBalloonEvent(e, Platform));

            e.DiskEvent.Type = DiskType.Unknown;
            e.DiskEvent.ParentControllerType = ControllerType.Unknown;
            e.DiskEvent.Phy = 4;
            // DiskType.Unknown drops the type word, which gives "disk at" instead of "SATA disk
            // at".
            Assert.Equal("Connected: disk at Controller 0, Phy 4.", BalloonInfoFactory.GetBalloonEvent(e, Platform));
        }

        [Fact]
        public void RemovedDiskNamesItsUsage()
        {
            ServiceMessageEventArgs e = Event(StorageEventType.Remove);
            e.DiskEvent.Type = DiskType.SATA;
            e.DiskEvent.Usage = DiskUsage.Backup;
            // Backup reads as "backup disk", while Unknown usage leaves just "disk".
            Assert.Equal("Removed: SATA disk used as backup disk.", BalloonInfoFactory.GetBalloonEvent(e, Platform));

            e.DiskEvent.Usage = DiskUsage.Unknown;
            Assert.Equal("Removed: SATA disk used as disk.", BalloonInfoFactory.GetBalloonEvent(e, Platform));
        }

        [Fact]
        public void VolumeEnclosureAndVmEventsFillTheirStrings()
        {
            // A volume event takes the name Vol0 from Event, an enclosure event takes the vendor,
            // and the VM event takes a fixed sentence.
            Assert.Equal("Volume Vol0 failed.", BalloonInfoFactory.GetBalloonEvent(Event(StorageEventType.VRFailed), Platform));

            ServiceMessageEventArgs e = Event(StorageEventType.EMInsert);
            e.EnclosureEvent.Vendor = "Acme";
            Assert.Equal("An enclosure from Acme was connected.", BalloonInfoFactory.GetBalloonEvent(e, Platform));

            Assert.Equal("A volume rebuild changed state.", BalloonInfoFactory.GetBalloonEvent(Event(StorageEventType.VDRebuildFailVM), Platform));
        }

        [Fact]
        public void OnlyADegradedVolumeGetsTheSecondVerifyLine()
        {
            string nl = Environment.NewLine;
            // Only VRDegraded adds the back-up line, with the same count of 7. Every line, the
            // last included, ends with a newline.
            Assert.Equal("Volume Vol0 is degraded." + nl + "Verify errors: 7" + nl + "Back up your data: 7 verify errors were found." + nl,
                BalloonInfoFactory.GetBalloonEvent(Event(StorageEventType.VRDegraded), Platform));
            Assert.Equal("Volume Vol0 needs to be rebuilt." + nl + "Verify errors: 7" + nl,
                BalloonInfoFactory.GetBalloonEvent(Event(StorageEventType.VRRebuildRequired), Platform));
        }

        [Fact]
        public void OtherEventsFallBackToThePlatformString()
        {
            // An event type with no string of its own returns the platform text, and so does a
            // null event.
            Assert.Equal(Platform, BalloonInfoFactory.GetBalloonEvent(Event(StorageEventType.SMARTCritical), Platform));
            Assert.Equal(Platform, BalloonInfoFactory.GetStorageEventStringFromType(StorageEventType.VMDControllerEnabled, Platform));
            Assert.Equal(Platform, BalloonInfoFactory.GetBalloonEvent(null, Platform));
        }

        [Fact]
        public void BalloonTakesItsTitleFromTheEventTitleAndItsSeverity()
        {
            // The balloon title comes from SystemEvent.EventTitle and the description from
            // EventType, so two different types are used to tell them apart.
            ServiceMessageEventArgs e = Event(StorageEventType.VRAdded);
            e.SystemEvent.EventTitle = StorageEventType.VDUpdateRecoveryPointInProgressVM;
            e.Severity = EventSeverity.Warning;
            BalloonInfo info = BalloonInfoFactory.GetBalloonInfo(e, Platform);
            Assert.Equal("A recovery point is being updated.", info.Title);
            Assert.Equal("Volume Vol0 was added.", info.Description);
            Assert.Equal(EventSeverity.Warning, info.Severity);
        }

        [Fact]
        public void LogOnStatesGiveTheirBalloonOrNone()
        {
            // No platform is passed here, so the log-on title is expected to be the fixed "Storage
            // Manager".
            BalloonInfo info = BalloonInfoFactory.GetLogOnBalloonInfo(SystemStateType.SerialATAOpROMNotPresent);
            Assert.Equal("Storage Manager", info.Title);
            Assert.Equal("The SATA option ROM is not present.", info.Description);
            Assert.Equal(EventSeverity.Warning, info.Severity);
            Assert.Equal(EventSeverity.Critical, BalloonInfoFactory.GetLogOnBalloonInfo(SystemStateType.VMDControllerConflictOptionROM).Severity);
            Assert.Equal(EventSeverity.Clear, BalloonInfoFactory.GetLogOnBalloonInfo(SystemStateType.IncompatibleBIOS).Severity);

            // A state that needs no log-on balloon, Normal among them, yields null instead of an
            // empty BalloonInfo.
            Assert.Null(BalloonInfoFactory.GetLogOnBalloonInfo(SystemStateType.VMDControllerControllerActiveWithOptionROM));
            Assert.Null(BalloonInfoFactory.GetLogOnBalloonInfo(SystemStateType.Normal));
        }
    }

    public class BalloonInfoTests
    {
        [Fact]
        public void IconFollowsSeverity()
        {
            // Each assertion fixes the icon for one severity. Critical maps to Error and Clear
            // maps to Info.
            Assert.Equal(ToolTipIcon.Error, new BalloonInfo { Severity = EventSeverity.Critical }.Icon);
            Assert.Equal(ToolTipIcon.Info, new BalloonInfo { Severity = EventSeverity.Clear }.Icon);
            Assert.Equal(ToolTipIcon.Warning, new BalloonInfo { Severity = EventSeverity.Warning }.Icon);
            Assert.Equal(ToolTipIcon.None, new BalloonInfo { Severity = EventSeverity.Error }.Icon);
        }
    }

    /// <summary>
    /// Joins the Desktop collection, so it never runs alongside StorageIconTests, whose balloon
    /// windows would also appear among the open forms.
    /// </summary>
    [Collection("Desktop")]
    public class BalloonQueueTests
    {
        [Fact]
        public void ShowsAtOnceWhenIdleQueuesWhileOneShowsAndShowsTheNextOnClose()
        {
            using (NotifyIcon icon = new NotifyIcon())
            {
                BalloonQueue queue = new BalloonQueue(icon);
                BalloonInfo first = Balloon("first"), second = Balloon("second"), third = Balloon("third");
                // The first Post shows at once because nothing is shown. The next two wait in
                // order of posting.
                queue.Post(first);
                queue.Post(second);
                queue.Post(third);
                Assert.Same(first, Current(queue));
                Assert.Equal(new[] { second, third }, Waiting(queue));

                // Closing the shown window is what makes the queue take the next waiting balloon.
                CloseShownBalloon();
                Assert.Same(second, Current(queue));
                // Flush clears only the waiting balloons. The current one stays until it is
                // closed, and after that nothing is shown.
                queue.Flush();
                Assert.Empty(Waiting(queue));
                CloseShownBalloon();
                Assert.Null(Current(queue));
            }
        }

        static BalloonInfo Balloon(string title)
        {
            return new BalloonInfo { Title = title, Description = title };
        }

        static object Field(object owner, string name)
        {
            // GetField returns null for a renamed field, so GetValue then throws
            // NullReferenceException, failing the test.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static BalloonInfo Current(BalloonQueue queue)
        {
            // Internal, so StorageIconTests can inspect the tray's queue with the same helpers.
            return (BalloonInfo)Field(queue, "mCurrentDisplayInfo");
        }

        internal static BalloonInfo[] Waiting(BalloonQueue queue)
        {
            // ToArray lists the waiting balloons in dequeue order.
            return ((Queue<BalloonInfo>)Field(queue, "mQueue")).ToArray();
        }

        internal static Form ShownBalloon()
        {
            // Picks the last BalloonWindow among the open forms, and throws when none is open.
            return Application.OpenForms.Cast<Form>().Last(form => form.GetType().Name == "BalloonWindow");
        }

        /// <summary>
        /// Closes the shown balloon window as Mono's NotifyIcon does, which reports the close.
        /// </summary>
        static void CloseShownBalloon()
        {
            Form balloon = ShownBalloon();
            // DeclaredOnly selects the Close that the balloon's own type declares instead of the
            // inherited Form.Close.
            balloon.GetType().GetMethod("Close", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Invoke(balloon, null);
        }
    }
}
