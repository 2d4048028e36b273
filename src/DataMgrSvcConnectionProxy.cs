using IAStorDataMgrSvcInterfaces;
using System.ServiceModel;

namespace IAStorIcon
{
    /// <summary>
    /// A Proxy used to communicate with the storage icon.  Used primarly so
    /// the connection can be disposed for reconnecting properly by disposing
    /// the proxy
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    class DataMgrSvcConnectionProxy : DuplexClientBase<IPublisher>, IPublisher
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="instance">The callback instance for the DuplexClientBase</param>
	    public DataMgrSvcConnectionProxy(ISubscriber instance) :
		    base(instance, "*")
	    {
	    }

        /// <summary>
        /// Subscribes to storage events from the SDMDataMgrSvc
        /// </summary>
        /// <returns>true if successful.</returns>
        public bool Subscribe()
        {
            // Each call goes over the WCF channel and can throw a communication exception if the
            // service is down or the channel has faulted.
            return Channel.Subscribe();
        }

        /// <summary>
        /// Recommends the StorDataMgrSvc remove this instance from the tracking list and stop
        /// asychronously sending events.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool Unsubscribe()
        {
            return Channel.Unsubscribe();
        }

        /// <summary>
        /// Determines if the service is 32 bit (false) or 64 bit (true)
        /// </summary>
        /// <returns>true 64bit, false otherwise</returns>
        public bool GetServerBit()
        {
            return Channel.GetServerBit();
        }

        /// <summary>
        /// Determines if an IRRT drive exist on the system, the drive may not exist in a 
        /// contextual manner.
        /// </summary>
        /// <returns>Status of the system</returns>
        public IAStorCommon.SystemStateType GetSystemState()
        {
            // The result is the value that GetLogOnBalloonInfo turns into a log-on balloon.
            return Channel.GetSystemState();
        }


    }
}
