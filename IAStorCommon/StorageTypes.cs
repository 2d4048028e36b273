using System.Runtime.Serialization;

namespace IAStorCommon
{
    /// <summary>
    /// The state of the machine's storage as the service reports it. NullState marks an event
    /// that carries no state.
    /// </summary>
    public enum SystemStateType
    {
        NullState,
        Normal,
        StorageBusy,
        NonCriticalStorage,
        CriticalStorage,
        DedupeExpired,
        Unsupported,
        PostFailure,
        IncompatibleBIOS,
        IRRTContentsPresent,
        SerialATAOpROMNotPresent,
        VMDControllerControllerActiveWithOptionROM,
        VMDControllerControllerActiveWithoutOptionROM,
        VMDControllerConflictOptionROM
    }

    /// <summary>
    /// What a storage event tells of; also names the title and the description of an event.
    /// </summary>
    public enum StorageEventType
    {
        VMDControllerEnabled, VMDDisableReboot, VMDEnableReboot, ASFStatus,
        SMARTCritical, SMARTNonCritical, SMARTClear, SMARTUnsupported, SMARTRetryFail,
        Insert, IAEPC_Insert, Remove, IAEPC_Remove, IsRebuildingAbort, OfflineAbort,
        BadBlock, AddToConfig, MakeConfigSpare, MakeMediaSpare, IncompatibleDisk, Failed,
        VRAdded, VRRebuildRequired, VRRebuildComplete, VRDegraded, VRFailed, VRSRetrySuccess,
        VMDDegradedDuplicate, VMDDegradedSpanned, VRCopyback_MergeRecover, VRCopybackRecover,
        VRMergeRecover, VRVolumesNormalAvail, VolumesNotification, CloneDiskRecover, VDcannotRAID,
        KBstatus, VDRAIDNotPartialyRedundant, EMInsert, EMRemove, PDNotInR5ofR5E, VDRecoveryEdge,
        PDErrorRateFail, PDConfigFail, PDErrorOverRides, VMDControllerDisabled, VMDRaidActive,
        VMDUnsupportedDriverVersion, VMDDisabled, LicenseStatus, PDConfigCpability,
        VDRebuildFailVM, VDUpdateRecoveryPointSucceedVM, VDRebuildResumedVM,
        VDUpdateRecoveryPointFailedVM, VDResumeUpdateRecoveryPointVM, VDUpdateRecoveryPointInProgressVM
    }

    public enum DiskType
    {
        Unknown,
        ATA,
        SATA
    }

    public enum DiskUsage
    {
        Unknown,
        ResilverSpace,
        Clone,
        Backup
    }

    public enum ControllerType
    {
        Unknown,
        SCU
    }
}

namespace IAStorCommon.IAStorDataMgrSvc
{
    /// <summary>
    /// The system part of a storage event: the state it leaves the storage in, and the title and
    /// description (formatted with EventArguments) that tell of it.
    /// </summary>
    [DataContract]
    public class SystemEvent
    {
        [DataMember]
        public SystemStateType SystemState { get; set; }

        [DataMember]
        public StorageEventType EventTitle { get; set; }

        [DataMember]
        public StorageEventType EventDescription { get; set; }

        [DataMember]
        public string[] EventArguments { get; set; }
    }

    /// <summary>
    /// The disk an event is about and where it is attached.
    /// </summary>
    [DataContract]
    public class DiskEvent
    {
        [DataMember]
        public DiskType Type { get; set; }

        [DataMember]
        public bool DirectAttached { get; set; }

        [DataMember]
        public int ParentController { get; set; }

        [DataMember]
        public ControllerType ParentControllerType { get; set; }

        [DataMember]
        public int Enclosure { get; set; }

        [DataMember]
        public int Slot { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public int Phy { get; set; }

        [DataMember]
        public DiskUsage Usage { get; set; }
    }

    /// <summary>
    /// The volume an event is about.
    /// </summary>
    [DataContract]
    public class VolumeEvent
    {
        [DataMember]
        public string VolumeName { get; set; }

        [DataMember]
        public int VerifyErrors { get; set; }
    }

    /// <summary>
    /// The enclosure an event is about.
    /// </summary>
    [DataContract]
    public class EnclosureEvent
    {
        [DataMember]
        public string Vendor { get; set; }
    }
}
