using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of type T over net.tcp to the application server's address, or to
    /// the alternate address when the first one does not answer.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String direccion, String direccionAlterna)
        {
            try
            {
                Channel = Abrir(direccion);
            }
            catch (CommunicationException)
            {
                Channel = Abrir(direccionAlterna);
            }
        }

        private static T Abrir(String direccion)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(direccion));
            T channel = factory.CreateChannel();
            ((IClientChannel)channel).Open();
            return channel;
        }
    }
}
