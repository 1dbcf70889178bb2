using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea un canal de sesion net.tcp hacia el servicio. Cada construccion crea un canal nuevo.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="dnsDiscovery">Direccion en la que se encuentra el servicio</param>
        /// <param name="dnsName">Identidad DNS por la que responde el servidor</param>
        public ServiceWrapper(string dnsDiscovery, string dnsName)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress(new Uri(dnsDiscovery), EndpointIdentity.CreateDnsIdentity(dnsName));
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, address);
            Channel = factory.CreateChannel();
        }
    }
}
