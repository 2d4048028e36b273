/*
 * Turns storage-service events and system-state values into BalloonInfo objects for the tray
 * balloons. GetBalloonInfo takes the description from GetBalloonEvent, takes the title from
 * GetStorageEventStringFromType and copies the event's severity. GetBalloonEvent also calls
 * GetStorageEventStringFromType, to get a localized template, and fills that template's
 * placeholders from the disk, volume or enclosure part of the event. GetLogOnBalloonInfo works
 * from a SystemStateType alone and can return null. All members are static, and the private
 * constructor stops instances from being made.
 */
using System;
using System.Windows.Forms;
using IAStorCommon;
using IAStorDataMgrSvcInterfaces;
using IAStorUtil;
using System.Text;
using System.Globalization;
namespace IAStorIcon
{    


    /// <summary>
    /// Creates a BalloonInfo object based on the type of the storage event
    /// </summary>
    public sealed class BalloonInfoFactory
    {
        /// <summary>
        /// Private and empty, so the class can only be used through its static methods.
        /// </summary>
        private BalloonInfoFactory()
        { 
        }

        /// <summary>
        /// Converts a storage event type into a human readable string
        /// </summary>
        /// <param name="eventType">Storage Event Type</param>
        /// <param name="platformString">string returned for events without a specific message</param>
        /// <returns>string representing the given event type</returns>
        public static string GetStorageEventStringFromType(StorageEventType eventType, string platformString)
        {
            // Maps each event type to a localized resource string, and several of these are format
            // templates that GetBalloonEvent later fills. The caller's platformString is returned
            // for VMDControllerEnabled and for any type that is not listed, so a new enum value
            // falls back to that text instead of failing.
            switch (eventType)
            {
                case StorageEventType.VMDControllerEnabled:
                    return platformString;
                case StorageEventType.VMDDisableReboot:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_17;
                case StorageEventType.VMDEnableReboot:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_18;
                case StorageEventType.ASFStatus:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_50;
                // The SMART texts are returned here, but GetBalloonEvent has no case for these
                // types, so a balloon description for them is platformString; only a title taken
                // from this method shows them.
                case StorageEventType.SMARTCritical:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_3;
                case StorageEventType.SMARTNonCritical:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_4;
                case StorageEventType.SMARTClear:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_5;
                case StorageEventType.SMARTUnsupported:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_43;
                case StorageEventType.SMARTRetryFail:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_44;
                // Insert, removal and abort templates are filled by GetBalloonEvent with two
                // arguments each, a disk-type label and either a location or a usage label.
                case StorageEventType.Insert:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_10;
                case StorageEventType.IAEPC_Insert:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_11;
                case StorageEventType.Remove:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_12;
                case StorageEventType.IAEPC_Remove:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_13;
                case StorageEventType.IsRebuildingAbort:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_14;
                case StorageEventType.OfflineAbort:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_15;
                // From here down to VRVolumesNormalAvail, most templates are filled by
                // GetBalloonEvent with the volume name as their only argument.
                case StorageEventType.BadBlock:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_19;
                case StorageEventType.AddToConfig:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_34;
                case StorageEventType.MakeConfigSpare:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_35;
                case StorageEventType.MakeMediaSpare:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_36;
                case StorageEventType.IncompatibleDisk:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_20;
                case StorageEventType.Failed:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_21;
                case StorageEventType.VRAdded:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_22;
                case StorageEventType.VRRebuildRequired:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_23;
                case StorageEventType.VRRebuildComplete:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_24;
                case StorageEventType.VRDegraded:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_25;
                case StorageEventType.VRFailed:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_26;
                case StorageEventType.VRSRetrySuccess:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_27;
                case StorageEventType.VMDDegradedDuplicate:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_28;
                case StorageEventType.VMDDegradedSpanned:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_29;
                case StorageEventType.VRCopyback_MergeRecover:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_30;
                case StorageEventType.VRCopybackRecover:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_31;
                case StorageEventType.VRMergeRecover:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_32;
                case StorageEventType.VRVolumesNormalAvail:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_33;
                case StorageEventType.VolumesNotification:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_37;
                case StorageEventType.CloneDiskRecover:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_38;
                case StorageEventType.VDcannotRAID:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_39;
                case StorageEventType.KBstatus:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_40;
                case StorageEventType.VDRAIDNotPartialyRedundant:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_41;
                // The enclosure insert and remove texts come from the I_3_0 resource group and are
                // filled with the enclosure vendor.
                case StorageEventType.EMInsert:
                    return IAStorIcon.L10N.IAStorIcon.I_3_0_14;
                case StorageEventType.EMRemove:
                    return IAStorIcon.L10N.IAStorIcon.I_3_0_15;
                case StorageEventType.PDNotInR5ofR5E:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_45;
                case StorageEventType.VDRecoveryEdge:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_46;
                case StorageEventType.PDErrorRateFail:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_47;
                case StorageEventType.PDConfigFail:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_48;
                case StorageEventType.PDErrorOverRides:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_49;
                // The VMD controller, license and capability texts are returned for callers that
                // use them directly; GetBalloonEvent gives platformString for these types.
                case StorageEventType.VMDControllerDisabled:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_6;
                case StorageEventType.VMDRaidActive:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_7;
                case StorageEventType.VMDUnsupportedDriverVersion:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_8;
                case StorageEventType.VMDDisabled:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_9;
                case StorageEventType.LicenseStatus:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_2;
                case StorageEventType.PDConfigCpability:
                    return IAStorIcon.L10N.IAStorIcon.I_1_0_42;
                // The recovery-point event types map to three I_11_5 resources, and several types
                // share a resource; GetBalloonEvent passes them no format arguments.
                case StorageEventType.VDRebuildFailVM:
                    return IAStorIcon.L10N.IAStorIcon.I_11_5_1;
                case StorageEventType.VDUpdateRecoveryPointSucceedVM:
                    return IAStorIcon.L10N.IAStorIcon.I_11_5_3;
                case StorageEventType.VDRebuildResumedVM:
                    return IAStorIcon.L10N.IAStorIcon.I_11_5_1;
                case StorageEventType.VDUpdateRecoveryPointFailedVM:
                    return IAStorIcon.L10N.IAStorIcon.I_11_5_2;
                case StorageEventType.VDResumeUpdateRecoveryPointVM:
                    return IAStorIcon.L10N.IAStorIcon.I_11_5_2;
                case StorageEventType.VDUpdateRecoveryPointInProgressVM:
                    return IAStorIcon.L10N.IAStorIcon.I_11_5_3;
                default:
                    return platformString;
            }
        }
        

        /// <summary>
        /// Creates a class that is used to display balloon events in the systray
        /// </summary>
        /// <param name="e">message event args</param>
        /// <param name="platformString">string used for events without a specific message</param>
        /// <returns>A balloon object</returns>
        public static BalloonInfo GetBalloonInfo(ServiceMessageEventArgs e, string platformString)
        {
            // The balloon is created before the null check, so a null e still gives a non-null
            // object with no title or description and the default Severity value, from which
            // BalloonInfo.Icon picks its icon.
            BalloonInfo stat = new BalloonInfo();          
                 
            // if a null event is sent, just return an empty balloon
            if (e != null)
            {
                // The description depends on e.EventType, which GetBalloonEvent uses to choose the
                // template and its arguments.
                stat.Description = GetBalloonEvent(e, platformString); 
                // The title comes from e.SystemEvent.EventTitle, not from e.EventType, so the
                // title and the description can come from different resource strings.
                stat.Title = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                    GetStorageEventStringFromType(e.SystemEvent.EventTitle, platformString));
                // Severity drives BalloonInfo.Icon: Critical gives the error icon, Warning the
                // warning icon and Clear the info icon.
                stat.Severity = e.Severity;
            }

            return stat;
        }

        /// <summary>
        /// Generates a full string from the event data
        /// </summary>
        /// <param name="e">Event Args</param>
        /// <param name="platformString">string used for events without a specific message</param>
        /// <returns>description of the event</returns>
        public static string GetBalloonEvent(ServiceMessageEventArgs e, string platformString)
        {

            // GetBalloonInfo never passes null here because it checks first; only direct callers
            // reach this branch and get platformString back.
            if (e == null)
            {
                return (platformString);
            }

            // Each group of cases builds the arguments its template expects: disk type and
            // location, disk type and usage, volume name, verify-error lines, enclosure vendor, or
            // nothing.
            switch (e.EventType)
            {
                case StorageEventType.Insert:
                case StorageEventType.IAEPC_Insert:
                case StorageEventType.IsRebuildingAbort:
                case StorageEventType.OfflineAbort:                
                    // The disk-type label is chosen the same way for all four of these events.
                    string diskType;

                    // ATA and SATA each have their own resource; every other DiskType falls
                    // through to I_3_0_6.
                    if (e.DiskEvent.Type == DiskType.ATA)
                    {
                        diskType = IAStorIcon.L10N.IAStorIcon.I_3_0_8;
                    }
                    else if (e.DiskEvent.Type == DiskType.SATA)
                    {
                        diskType = IAStorIcon.L10N.IAStorIcon.I_3_0_7;
                    }
                    else
                    {
                        diskType = IAStorIcon.L10N.IAStorIcon.I_3_0_6;
                    }

                    string location = IAStorIcon.L10N.IAStorIcon.I_3_0_13;
                    // The location text depends on how the disk is attached. A disk that is not
                    // direct-attached is described by controller, enclosure and slot; a
                    // direct-attached disk is described by its controller and then either its port
                    // or its phy.
                    if (e.DiskEvent.DirectAttached == false)
                    {
                        // Six fields, as three label and value pairs joined by commas: the
                        // controller, the enclosure and the slot.
                        location = String.Format(
                                                    System.Globalization.CultureInfo.CurrentCulture,
                                                    "{0} {1}, {2} {3}, {4} {5}",
                                                    IAStorIcon.L10N.IAStorIcon.I_3_0_1,
                                                    e.DiskEvent.ParentController,
                                                    IAStorIcon.L10N.IAStorIcon.I_3_0_4,
                                                    e.DiskEvent.Enclosure,
                                                    IAStorIcon.L10N.IAStorIcon.I_3_0_5,
                                                    e.DiskEvent.Slot);
                    }
                    else
                    {
                        // Only SCU controllers give a port number; every other controller type
                        // gives a phy number.
                        if (e.DiskEvent.ParentControllerType == ControllerType.SCU)
                        {
                            // With ParentController 0 and Port 2, this gives the I_3_0_1 text, a
                            // space, 0, a comma and a space, the I_3_0_2 text, a space and 2.
                            location = String.Format(
                                                        System.Globalization.CultureInfo.CurrentCulture,
                                                        "{0} {1}, {2} {3}",
                                                        IAStorIcon.L10N.IAStorIcon.I_3_0_1,
                                                        e.DiskEvent.ParentController,
                                                        IAStorIcon.L10N.IAStorIcon.I_3_0_2,
                                                        e.DiskEvent.Port);
                        }
                        else
                        {
                            location = String.Format(
                                                        System.Globalization.CultureInfo.CurrentCulture,
                                                        "{0} {1}, {2} {3}",
                                                        IAStorIcon.L10N.IAStorIcon.I_3_0_1,
                                                        e.DiskEvent.ParentController,
                                                        IAStorIcon.L10N.IAStorIcon.I_3_0_3,
                                                        e.DiskEvent.Phy);
                        }
                    }

                    // The event's template receives the disk type as {0} and the location as {1};
                    // String.Format throws FormatException if the template uses an index above 1.
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                GetStorageEventStringFromType(e.EventType, platformString),
                                                diskType, 
                                                location);

                // A removal reports the disk type and how the disk was used, not where it sat.
                case StorageEventType.Remove:
                case StorageEventType.IAEPC_Remove:
                    string removedDiskType;
                    // This is the same disk-type choice as in the insert cases above.
                    if (e.DiskEvent.Type == DiskType.ATA)
                    {
                        removedDiskType = IAStorIcon.L10N.IAStorIcon.I_3_0_8;
                    }
                    else if (e.DiskEvent.Type == DiskType.SATA)
                    {
                        removedDiskType = IAStorIcon.L10N.IAStorIcon.I_3_0_7;
                    }
                    else
                    {
                        removedDiskType = IAStorIcon.L10N.IAStorIcon.I_3_0_6;
                    }

                    string diskUsage;

                    // ResilverSpace, Clone and Backup each have their own label; any other usage
                    // gets I_3_0_6, the same resource that is used as the fallback disk type.
                    if (e.DiskEvent.Usage == DiskUsage.ResilverSpace)
                    {
                        diskUsage = IAStorIcon.L10N.IAStorIcon.I_3_0_10;
                    }
                    else if (e.DiskEvent.Usage == DiskUsage.Clone)
                    {
                        diskUsage = IAStorIcon.L10N.IAStorIcon.I_3_0_12;
                    }
                    else if (e.DiskEvent.Usage == DiskUsage.Backup)
                    {
                        diskUsage = IAStorIcon.L10N.IAStorIcon.I_3_0_11;
                    }
                    else
                    {
                        diskUsage = IAStorIcon.L10N.IAStorIcon.I_3_0_6;
                    }

                    // The template receives the disk type as {0} and the usage label as {1}.
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                    GetStorageEventStringFromType(e.EventType, platformString),
                                    removedDiskType,
                                    diskUsage);


                    
                // These volume events fill only {0} of their template, with
                // e.VolumeEvent.VolumeName.
                case StorageEventType.BadBlock:
                case StorageEventType.AddToConfig:
                case StorageEventType.MakeConfigSpare:
                case StorageEventType.MakeMediaSpare:
                case StorageEventType.VDRAIDNotPartialyRedundant:
                case StorageEventType.IncompatibleDisk:
                case StorageEventType.Failed:
                case StorageEventType.VMDDegradedDuplicate:
                case StorageEventType.VMDDegradedSpanned:
                case StorageEventType.VRAdded:
                case StorageEventType.VRRebuildComplete:
                case StorageEventType.VRFailed:
                case StorageEventType.VRSRetrySuccess:
                case StorageEventType.VRCopyback_MergeRecover:
                case StorageEventType.VRCopybackRecover:
                case StorageEventType.VRMergeRecover:
                case StorageEventType.VRVolumesNormalAvail:
                case StorageEventType.VolumesNotification:
                case StorageEventType.CloneDiskRecover:
                case StorageEventType.VDcannotRAID:
                case StorageEventType.KBstatus:
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                GetStorageEventStringFromType(e.EventType, platformString),
                                e.VolumeEvent.VolumeName);

                // These two events add verify-error lines after the volume message.
                case StorageEventType.VRRebuildRequired:
                case StorageEventType.VRDegraded:
                    string strEvent = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                GetStorageEventStringFromType(e.EventType, platformString),
                                                e.VolumeEvent.VolumeName);

			        // The builder starts with the formatted volume message. AppendLine("") then
			        // ends that line, and each later AppendLine adds its text and a line break, so
			        // the result ends with a trailing line break. For VRRebuildRequired with
			        // VerifyErrors 3, the result is the volume message, a line break, the
			        // I_11_5_10 text with 3 filled in, and a line break.
			        StringBuilder builder = new StringBuilder(strEvent);

			        // strEvent is reused here for the verify-error line, because the volume
			        // message is already in the builder.
			        strEvent = String.Format(System.Globalization.CultureInfo.CurrentCulture,
				                IAStorIcon.L10N.IAStorIcon.I_11_5_10,
				                e.VolumeEvent.VerifyErrors);

			        builder.AppendLine("");
			        builder.AppendLine(strEvent);

                    // Only VRDegraded gets the second line, from I_11_5_11, and both lines are
                    // filled with the same VerifyErrors value.
                    if (e.EventType == StorageEventType.VRDegraded)
                    {
                        strEvent = String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                IAStorIcon.L10N.IAStorIcon.I_11_5_11,
                                e.VolumeEvent.VerifyErrors);

                        builder.AppendLine(strEvent);
                    }

			        return builder.ToString();
                // Enclosure events fill {0} with e.EnclosureEvent.Vendor.
                case StorageEventType.EMInsert:
                case StorageEventType.EMRemove:
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                               GetStorageEventStringFromType(e.EventType, platformString),
                               e.EnclosureEvent.Vendor);

                // These recovery events pass no arguments, so their template is returned as
                // written, with escaped braces such as {{ reduced to single ones.
                case StorageEventType.VDRebuildFailVM:
                case StorageEventType.VDUpdateRecoveryPointSucceedVM:
                case StorageEventType.VDResumeUpdateRecoveryPointVM:
                case StorageEventType.VDUpdateRecoveryPointFailedVM:
                case StorageEventType.VDUpdateRecoveryPointInProgressVM:
                case StorageEventType.VDRebuildResumedVM:
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                               GetStorageEventStringFromType(e.EventType, platformString));

                // Any other type, such as the SMART, license or VMD controller events, returns
                // platformString instead of its mapped string.
                default:
                    return (platformString);


            }
        }

        /// <summary>
        /// Generates an appropriate string for all system based events
        /// </summary>
        /// <param name="systemData">State of the system</param>
        /// <returns>Baloon Info that represents the event(s)</returns>
        public static BalloonInfo GetLogOnBalloonInfo(SystemStateType systemData)
        {
           // Log-on balloons always carry the I_1_0_1 title, and their content depends only on the
           // system state, not on an event.
           BalloonInfo rv = new BalloonInfo();
           rv.Title = IAStorIcon.L10N.IAStorIcon.I_1_0_1;               

           // Each handled state sets a severity and a description.
           // VMDControllerControllerActiveWithOptionROM and every unlisted state set rv to null,
           // so callers must check for null before posting the result.
           switch(systemData)
           {
               // IncompatibleBIOS and IRRTContentsPresent use Clear severity, which shows the info
               // icon.
               case SystemStateType.IncompatibleBIOS:
                   rv.Severity = EventSeverity.Clear;
                   rv.Description = IAStorIcon.L10N.IAStorIcon.I_1_0_45;
                   break;
               case SystemStateType.IRRTContentsPresent:   
                   rv.Severity = EventSeverity.Clear;
                   rv.Description = IAStorIcon.L10N.IAStorIcon.I_1_0_42;
                   break;
               // Warning severity shows the warning icon, as for the VMD state without an option
               // ROM below.
               case SystemStateType.SerialATAOpROMNotPresent:   
                   rv.Severity = EventSeverity.Warning;
                   rv.Description = IAStorIcon.L10N.IAStorIcon.I_12_5_0;
                   break;
               case SystemStateType.VMDControllerControllerActiveWithOptionROM:
                   rv = null;                
                   break;
               case SystemStateType.VMDControllerControllerActiveWithoutOptionROM:
                   rv.Severity = EventSeverity.Warning;
                   rv.Description = IAStorIcon.L10N.IAStorIcon.I_1_0_43;
                   break;
               // Critical severity shows the error icon.
               case SystemStateType.VMDControllerConflictOptionROM:
                   rv.Severity = EventSeverity.Critical;
                   rv.Description = IAStorIcon.L10N.IAStorIcon.I_1_0_44;
                   break;                                    
               default:
                   rv = null;
                   break;
               
           }
           // rv is null here whenever the switch cleared it.
           return rv;
        }

    }
}
