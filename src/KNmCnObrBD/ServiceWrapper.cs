using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF (net.tcp) al servidor de aplicaciones Kactus: valueA es el host y valueB el puerto.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmCnObrWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
