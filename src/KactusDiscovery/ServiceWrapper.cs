using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the WCF channel to the application server at net.tcp://{direccion}/{servicio}, where
    /// direccion is the server's host:port and servicio the service's path. The contract requires
    /// a session, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string direccion, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + direccion + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
