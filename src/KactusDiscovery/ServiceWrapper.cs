using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF session channel of contract T to the app server at host valueA, port valueB.
    /// The endpoint is named after the contract, as net.tcp://{valueA}:{valueB}/{typeof(T).Name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
