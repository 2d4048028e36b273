// Stand-in for the storage data-manager service, which is outside this project: it keeps the
// subscribers, answers the platform and the storage state it is given, and pushes the events it
// is handed to every subscriber.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using IAStorCommon;
using IAStorDataMgrSvcInterfaces;

namespace IAStorDataMgrSvc
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PublisherService : IPublisher
    {
        /// <summary>
        /// The address of the client endpoint in IAStorIcon's App.config.
        /// </summary>
        public const string Address = "net.tcp://localhost:8731/IAStorDataMgrSvc";

        /// <summary>
        /// The subscribers' callback channels by session.
        /// </summary>
        private readonly Dictionary<string, ISubscriber> mSubscribers = new Dictionary<string, ISubscriber>();

        public bool ServerBit { get; set; }

        public SystemStateType SystemState { get; set; } = SystemStateType.Normal;

        public int SubscriberCount
        {
            get { lock (mSubscribers) return mSubscribers.Count; }
        }

        /// <summary>
        /// Where the service itself listens, behind the relay at Address.
        /// </summary>
        private const int InnerPort = 8732;

        /// <summary>
        /// Hosts the service on net.tcp at Address, with no security. Mono's client connects as soon
        /// as a proxy is built, and Mono's listener waits on one connection's first bytes before it
        /// accepts the next, so a proxy that is never opened would stop the service: a relay at
        /// Address hands a connection on to the service only once the client has sent something.
        /// </summary>
        public ServiceHost Open()
        {
            ServiceHost host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IPublisher), new NetTcpBinding(SecurityMode.None), Address,
                new UriBuilder(Address) { Port = InnerPort }.Uri);
            host.Open();
            TcpListener relay = new TcpListener(IPAddress.Loopback, new Uri(Address).Port);
            relay.Start();
            host.Closed += (sender, e) => relay.Stop();
            Task.Run(async () =>
            {
                while (true)
                    Relay(await relay.AcceptTcpClientAsync());
            });
            return host;
        }

        private static async void Relay(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] first = new byte[1];
                if (await stream.ReadAsync(first, 0, 1) == 0)
                    return;
                using (TcpClient inner = new TcpClient())
                {
                    await inner.ConnectAsync(IPAddress.Loopback, InnerPort);
                    NetworkStream innerStream = inner.GetStream();
                    await innerStream.WriteAsync(first, 0, 1);
                    await Task.WhenAny(stream.CopyToAsync(innerStream), innerStream.CopyToAsync(stream));
                }
            }
        }

        public bool Subscribe()
        {
            lock (mSubscribers)
                mSubscribers[OperationContext.Current.SessionId] = OperationContext.Current.GetCallbackChannel<ISubscriber>();
            Console.WriteLine("Subscribed a client");
            return true;
        }

        public bool Unsubscribe()
        {
            bool removed;
            lock (mSubscribers)
                removed = mSubscribers.Remove(OperationContext.Current.SessionId);
            Console.WriteLine("Unsubscribed a client");
            return removed;
        }

        public bool GetServerBit()
        {
            return ServerBit;
        }

        public SystemStateType GetSystemState()
        {
            return SystemState;
        }

        /// <summary>
        /// Pushes the event to every subscriber and drops those whose callback fails.
        /// </summary>
        /// <returns>how many subscribers it reached</returns>
        public int Publish(ServiceMessageEventArgs e)
        {
            List<KeyValuePair<string, ISubscriber>> subscribers;
            lock (mSubscribers)
                subscribers = new List<KeyValuePair<string, ISubscriber>>(mSubscribers);
            int reached = 0;
            foreach (KeyValuePair<string, ISubscriber> subscriber in subscribers)
            {
                try
                {
                    subscriber.Value.PublishMessage(e);
                    reached++;
                }
                catch (Exception ex)
                {
                    lock (mSubscribers)
                        mSubscribers.Remove(subscriber.Key);
                    Console.WriteLine("Dropped a client: " + ex.Message);
                }
            }
            return reached;
        }
    }
}
