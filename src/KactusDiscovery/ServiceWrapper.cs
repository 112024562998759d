using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at net.tcp://{server}:{port}/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + ":" + port + "/"));
            OperationKnownTypes.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
