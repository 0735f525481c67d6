// Stand-in for the application server, the WCF service of IKNmAccatWCF that KNmAccat calls. It
// runs under Mono and answers each call from its inputs: a session logs in with the user and
// password given on the command line, and the data providers share one store of rows by name.
// Usage: mono AppServer.exe <port> <user> <password>
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using KNmAccatBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmAccatServicio : IKNmAccatWCF
    {
        public static string Usuario;
        public static string Clave;
        static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();
        bool conectado;

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
                return "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
            return valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// Prints the call with its arguments and, where it requires login, faults a session that
        /// has not logged in.
        /// </summary>
        void Imprimir(string llamada, bool requiereLogin, params object[] argumentos)
        {
            Console.WriteLine(llamada + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (requiereLogin && !conectado)
                throw new FaultException("Sesión no iniciada: ingrese con ProgramLogin antes de " + llamada);
        }

        static List<object> Filas(string proveedor)
        {
            lock (proveedores)
            {
                List<object> filas;
                if (!proveedores.TryGetValue(proveedor, out filas))
                    proveedores[proveedor] = filas = new List<object>();
                return filas;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Imprimir("ProgramLogin", false, pDataIN);
            conectado = pDataIN != null && pDataIN.Length >= 2 && Usuario.Equals(pDataIN[0]) && Clave.Equals(pDataIN[1]);
            pDataOUT = conectado ? new object[] { pDataIN[0] } : new object[0];
            pStError = conectado ? "" : "Usuario o clave no válidos";
            return conectado ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Imprimir("Generic", true, pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Imprimir("BuscarFechaServidor", true);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Imprimir("ActualizarSalidas", true, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Imprimir("BuscarPathProgramaArreglo", true, pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Imprimir("GenerarRMT", true, pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Imprimir("AsignaEmpresa", true, pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Imprimir("EjecutarSQL", true, pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Imprimir("AS_ApplyUpdates", true, ProviderName, Delta, MaxErrors, OwnerData);
            List<object> filas = Filas(ProviderName);
            lock (filas)
                filas.AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Imprimir("AS_GetRecords", true, ProviderName, Count, Options, CommandText, Params, OwnerData);
            List<object> filas = Filas(ProviderName);
            object[] registros;
            lock (filas)
                registros = (Count == -1 ? filas : filas.Take(Count)).ToArray();
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Imprimir("AS_DataRequest", true, ProviderName, Data);
            return Data;
        }

        /// <summary>
        /// The contract gives this operation no known types, so the names travel as one string
        /// separated by commas rather than as an array.
        /// </summary>
        public object AS_GetProviderNames()
        {
            Imprimir("AS_GetProviderNames", true);
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Imprimir("AS_GetParams", true, ProviderName, OwnerData);
            List<object> filas = Filas(ProviderName);
            lock (filas)
                return filas.Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Imprimir("AS_RowRequest", true, ProviderName, Row, RequestType, OwnerData);
            List<object> filas = Filas(ProviderName);
            lock (filas)
                return filas[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Imprimir("AS_Execute", true, ProviderName, CommandText, Params, OwnerData);
        }
    }

    /// <summary>
    /// Mono's server ignores [ServiceKnownType] on synchronous operations; this serializer behavior
    /// hands the operation's known types to every serializer it creates.
    /// </summary>
    class SerializadorConTipos : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operacion;

        public SerializadorConTipos(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, System.Xml.XmlDictionaryString name, System.Xml.XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operacion.KnownTypes);
        }
    }

    /// <summary>
    /// Mono writes a FaultException's default fault code badly and without RelatesTo, which the
    /// .NET client reads as a dropped session; this handler builds the fault itself.
    /// </summary>
    class ManejadorFallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            FaultCode codigo = FaultCode.CreateSenderFaultCode("Error", "http://kactus");
            fault = Message.CreateMessage(version, MessageFault.CreateFault(codigo, error.Message), "http://kactus/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher despachador in serviceHostBase.ChannelDispatchers)
                despachador.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Uso: mono AppServer.exe <puerto> <usuario> <clave>");
                return 2;
            }
            KNmAccatServicio.Usuario = args[1];
            KNmAccatServicio.Clave = args[2];
            string direccion = "net.tcp://localhost:" + args[0] + "/IKNmAccatWCF";
            ServiceHost host = new ServiceHost(typeof(KNmAccatServicio));
            ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IKNmAccatWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConTipos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            while (Console.In.ReadLine() != null)
            {
            }
            host.Close();
            return 0;
        }
    }
}
