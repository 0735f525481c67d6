/*
 * Exposes a COM object that forwards each call over one shared channel to a session-based WCF
 * service, turning COM variants such as DBNull or single values into the object arrays the
 * contract needs, and turning service errors into COMException. Set_Appserver must run first to
 * build the channel and remember the endpoint; ProgramLogin then logs in and keeps its input, so
 * InicializaServer can later rebuild the channel and replay that login. Depending on the method, a
 * communication failure or timeout reconnects and retries once, reconnects and then throws, or
 * only throws. Dispose closes the channel, or aborts it when faulted.
 */
namespace KNmAccatBD
{
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using KNmAccatBD.ServiceReference;

    /// <summary>
    /// Registered for COM under a fixed GUID and ProgId with an AutoDual class interface, so
    /// clients also reach the public AS_ methods, which IKNmAccat does not declare.
    /// </summary>
    [Guid("5677C7F5-3224-4C15-9DBE-A2D71B76EE43")]
    [ProgId("KNmAccatBD.KNmAccat")]
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class KNmAccat : IKNmAccat , Midas.IAppServer, IDisposable
    
    {
        
        /// <summary>
        /// Shared by every call and null until Set_Appserver runs; a call made before then throws
        /// NullReferenceException, which the general handler wraps into a COMException.
        /// </summary>
        private IKNmAccatWCF com;
        /// <summary>
        /// Appended to the exception type name on timeouts and some communication failures,
        /// directly after it in the AS_ methods and Generic, and after two spaces from
        /// BuscarFechaServidor on.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer; the two out fields below
        /// only receive that replay's results.
        /// </summary>
        object g_data_in = null;
        object g_data_out = null;
        string g_Txterror = null;
        /// <summary>
        /// Kept by Set_Appserver so that InicializaServer can rebuild the channel to the same
        /// endpoint.
        /// </summary>
        string g_servidor = null;
        string g_puerto = null;

        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor; no
        /// channel exists until Set_Appserver is called.
        /// </summary>
        public KNmAccat() 
        {
        }
        /// <summary>
        /// Rebuilds the channel and logs in again with the stored input, so Set_Appserver and
        /// ProgramLogin must already have run. A login result of 1 becomes a COMException carrying
        /// the error text, and a service fault during the login surfaces as a COMException from
        /// ProgramLogin.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string servidor , string puerto)
        {
            // Server and port are stored before the old channel is dropped, so a later reconnect
            // targets the same endpoint.
            g_servidor = servidor;
            g_puerto = puerto;
            // The previous channel is aborted, which releases its session and connection.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only a new channel is created here and no login is sent, which is why
            // InicializaServer calls ProgramLogin next.
            com = new ServiceWrapper<IKNmAccatWCF>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On a communication failure or timeout it reconnects but does not send the update again,
        /// since the server may already have applied it; the caller gets a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop hands the client as
                // a Null variant instead of an empty one.
                if (retorno == null)
                    return DBNull.Value;
                return retorno;
            }

            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above that one. Otherwise server faults would trigger a reconnect.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // The channel is rebuilt so the next call can work, and then the original
                // communication error is reported; if the login fails, its COMException takes this
                // one's place.
                InicializaServer();
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                InicializaServer();
                // The message is the type name followed at once by the inactivity text, for
                // example "System.TimeoutException" with no separator before it.
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // DBNull parameters become an empty string, which the next step wraps, so the service
            // always receives an array.
            if (Params is DBNull)
                Params = "";

            object[] parametros;

            // An array is passed as is; any other value is wrapped, so Params = 5 becomes { 5 }
            // and null becomes { null }.
            if (Params is object[] && !(Params is DBNull))
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to an empty string on return, so values the service writes back
                // into parametros do not reach the caller.
                Params = "";
                return retorno;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt, the login is replayed and the read is retried once. An
                // exception from the retry is not caught by the handlers below, so it reaches the
                // caller unwrapped.
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return retorno;

            }
            catch (TimeoutException)
            {
                // A timeout is handled the same way: reconnect, log in again and repeat the read
                // once.
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // Data is cast outside the try, so a value that is not an array throws
            // InvalidCastException to the caller unwrapped; DBNull becomes { "" }.
            if (!(Data is DBNull))
                parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Only a communication failure reconnects and retries once; a timeout is reported
                // without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect and single retry as AS_DataRequest; a failing retry escapes
                // unwrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, as above.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, as above.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // No path here reconnects: a communication failure passes on only its message and
            // leaves the channel as it is.
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code. InicializaServer treats 1 as failure. A communication
        /// failure or timeout returns 1 with the error text instead of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast so that InicializaServer can replay it, even
                // if the cast below then fails.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Out parameters must be assigned on every return path, so this path sets the
                // output to 0 and uses the exception message as the error text.
                p_data_out = 0;
                p_txtError = exception.Message; 
                return 1;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0; //lo declaro porque sino en AutoVba indica un error si no hay salida sólo de entrada.
                p_txtError = exception.Message; 
                return 1; 
            }
            catch (Exception ex)
            {
                
                // This general handler alone passes only the message, without the exception type
                // name.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;
            // DBNull becomes { "" }; any other value is cast outside the try, so a value that is
            // not an array throws InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
                parametros = (object[])pDataIN;
            
            try
            {
                object[] arrOut;
                int resultado = com.Generic(parametros, out  arrOut);
                pDataOUT = arrOut;
                return resultado;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // A communication failure gets the same inactivity message as a timeout, and no
                // reconnect is tried.
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Neither a communication failure nor a timeout reconnects here; both report the
                // inactivity message.
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Nothing is returned, so success shows only in the absence of an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast sits inside the try, so input that is not an array becomes a
                // COMException naming InvalidCastException, unlike in Generic and AS_DataRequest.
                object[] parametros = (object[])pArrPrograma;
                object[] arrOut;
                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out arrOut);
                pDataOUT = arrOut;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's result code is passed back unchanged.
                object[] parametros = (object[])pDataIN;
                int resultado = com.GenerarRMT(parametros);
                return resultado;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Nothing is returned; a failure shows only as a COMException, and the channel is
                // not rebuilt on a communication failure or timeout.
                object[] parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// The only business call that reconnects on a communication failure or timeout. The
        /// statement is not sent again, since the server may already have run it. A failing login
        /// inside InicializaServer raises a COMException that goes straight to the caller.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                object[] arrOut;
                int resultado = com.EjecutarSQL(parametros, out arrOut, out pStError);
                pDataOUT = arrOut;
                return resultado;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Reconnecting leaves the channel logged in for the caller's next statement, while
                // this one is still reported as failed.
                InicializaServer();
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException exception)
            {
                InicializaServer();
                throw new COMException(exception.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted; in any
                // other state Close ends the session in an orderly way.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

    }
}
