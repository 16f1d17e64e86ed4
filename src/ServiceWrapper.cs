using System.ServiceModel;

namespace KactusDiscovery {
    /// <summary>
    /// Builds the WCF channel to the application server: valueA is the server's address
    /// (host:port), valueB the service's name.
    /// </summary>
    public class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB) {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB)).CreateChannel();
        }
    }
}
