namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the WCF channel of contract T to the application server at net.tcp://valueA:valueB/
    /// followed by the contract's name, where valueA is the host and valueB the port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
