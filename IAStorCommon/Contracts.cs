using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using IAStorCommon;
using IAStorCommon.IAStorDataMgrSvc;
using IAStorUtil;

namespace IAStorDataMgrSvcInterfaces
{
    /// <summary>
    /// The storage data-manager service: clients subscribe to its storage events and ask for the
    /// platform and the storage state.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ISubscriber), SessionMode = SessionMode.Required)]
    public interface IPublisher
    {
        [OperationContract]
        bool Subscribe();

        [OperationContract]
        bool Unsubscribe();

        [OperationContract]
        bool GetServerBit();

        [OperationContract]
        SystemStateType GetSystemState();
    }

    /// <summary>
    /// The callback through which the service pushes storage events to a subscriber.
    /// </summary>
    public interface ISubscriber
    {
        [OperationContract(IsOneWay = true)]
        void PublishMessage(ServiceMessageEventArgs e);
    }

    /// <summary>
    /// Receives the pushed events and raises MessageEventHandler for each, on a pool thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class PublisherClient : ISubscriber
    {
        public event EventHandler<ServiceMessageEventArgs> MessageEventHandler;

        public void PublishMessage(ServiceMessageEventArgs e)
        {
            MessageEventHandler?.Invoke(this, e);
        }
    }

    /// <summary>
    /// One storage event: its type and severity, and the system, disk, volume and enclosure parts
    /// that describe it.
    /// </summary>
    [DataContract]
    public class ServiceMessageEventArgs : EventArgs
    {
        [DataMember]
        public StorageEventType EventType { get; set; }

        [DataMember]
        public EventSeverity Severity { get; set; }

        [DataMember]
        public SystemEvent SystemEvent { get; set; } = new SystemEvent();

        [DataMember]
        public DiskEvent DiskEvent { get; set; } = new DiskEvent();

        [DataMember]
        public VolumeEvent VolumeEvent { get; set; } = new VolumeEvent();

        [DataMember]
        public EnclosureEvent EnclosureEvent { get; set; } = new EnclosureEvent();
    }
}
