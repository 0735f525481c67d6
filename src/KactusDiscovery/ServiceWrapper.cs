namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the WCF channel of contract T to the application server at net.tcp://servidor:puerto/
    /// followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string servidor, string puerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
