using System.ServiceModel;

namespace KactusDiscovery
{
    // Abre el canal WCF (net.tcp con TLS; se valida el certificado del servidor y su nombre) al servidor de aplicaciones Kactus en servidor:puerto.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            var factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/KNmCnObrWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
