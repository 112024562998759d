using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at net.tcp://{valueA}:{valueB}/
    /// (valueA the host, valueB the port).
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
            OperationKnownTypes.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
