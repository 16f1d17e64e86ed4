using System.ServiceModel;

namespace KactusDiscovery {
    /// <summary>
    /// Builds the WCF channel to the application server: address is the server's host:port,
    /// service the service's name.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string service) {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + address + "/" + service)).CreateChannel();
        }
    }
}
