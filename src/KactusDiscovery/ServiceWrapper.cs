using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string servidor, string puerto)
        {
            // The server must listen on a path named as T, with Transport security.
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
        }

        public T Channel
        {
            // Each read creates a new channel.
            get { return factory.CreateChannel(); }
        }
    }
}
