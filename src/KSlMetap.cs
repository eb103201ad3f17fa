/*
 * Forwards calls from COM clients to a session-based WCF service and turns service errors into
 * COMException. It also converts arguments between variant objects and the object arrays the
 * contract expects. Set_Appserver must run first, because it builds the channel every other member
 * uses. ProgramLogin records the login data that InicializaServer later reuses. Some methods
 * handle a broken channel or a timeout by rebuilding the channel, signing in again and repeating
 * the call once. The others report the inactivity message instead. The channel, the endpoint
 * values and the login data are shared state kept in the fields.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
namespace KSlMetapBD
{
    /// <summary>
    /// Exposed to COM under this ProgId and class GUID. AutoDual generates a dual class interface,
    /// so both late-bound and early-bound COM clients can reach the public methods, including the
    /// Midas.IAppServer ones.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("72449D90-8DEF-47ED-84AE-776BA09D482D"),
    ProgId("KSlMetapBD.KSlMetap")]
    public class KSlMetap : IKSlMetap, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the session contract. It is null until Set_Appserver runs. Any forwarding call
        /// made before then fails with NullReferenceException, which the general catch wraps as a
        /// COMException.
        /// </summary>
        private ServiceReference.IKSlMetapWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so that InicializaServer can sign in again with
        /// it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the sign-in that InicializaServer performs; only that path
        /// writes these two fields.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the latest Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_host;
        private string g_port;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A CommunicationException or TimeoutException causes one reconnect and one repeat.
            // The repeat runs inside the catch block, so if it fails, its exception reaches the
            // caller as thrown, not wrapped.
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one. A fault raised by the service is reported with its
                // message alone and never causes a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (Exception ex)
            {
                // Other errors join the type name and the message with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Retorna la información de la consulta realizada.
        /// </summary>
        /// <param name="CommandText">Sql</param>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
                                    ref object Params, ref object OwnerData)
        {
            // A null SQL text is sent as an empty string. A DBNull Params becomes an empty string
            // so that the step below wraps it.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            // The contract takes an object array. An array is passed through as it is, and any
            // other value becomes the single element of a new array: Params = 5 is sent as { 5 },
            // DBNull as { "" } and null as { null }.
            object[] Paramss;
            if (Params is object[] && !(Params is DBNull))
                Paramss = (object[])Params;
            else
            {
                Paramss = new object[1];
                Paramss[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Paramss, ref OwnerData);
                // Whatever the service returns through Paramss, the caller gets Params back as an
                // empty string.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Paramss, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Paramss, ref OwnerData);
                Params = "";
                return result;
                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // This runs before the try block. A Data value that is neither DBNull nor an object
            // array therefore throws InvalidCastException directly instead of a COMException, and
            // null passes through as a null array.
            var Datas = !(Data is DBNull) ? (object[])Data : new object[1] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, Datas);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The request is repeated once on the rebuilt channel; this method does not catch
                // an exception from the repeat.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Datas);
                
            }
            catch (TimeoutException ex)
            {
                // On a timeout this method does not reconnect. The caller gets the exception type
                // name followed by the sign-in-again text in InactivityMessage.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {

                // Same single reconnect and repeat as AS_DataRequest; a timeout is reported with
                // InactivityMessage and causes no reconnect.
                InicializaServer();
                return com.AS_GetProviderNames();
                
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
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
                // OwnerData is passed by reference, so the value the proxy hands back replaces the
                // caller's.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
                
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // A broken channel leads to one reconnect and repeat; a timeout does not.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the read methods, this one never reconnects. A broken channel is reported
                // with only the exception's message.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Appended directly after an exception type name in the AS_ methods and Generic. From
        /// BuscarFechaServidor on, it is separated from the type name by two spaces.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Realiza logeo al programa
        /// </summary>
        /// <param name="p_data_in">Información de logeo</param>
        /// <param name="p_txtError">Error</param>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a sign-in that fails replaces the
                // data InicializaServer will reuse. When InicializaServer calls this method, it
                // passes the stored value back in unchanged.
                g_data_in = p_data_in;
                // A value that is not an object array throws InvalidCastException, which the last
                // catch wraps using the message alone.
                var dIn = (object[])p_data_in;

                object[] dOut;
                var retorno = com.ProgramLogin(dIn, out dOut, out p_txtError);
                p_data_out = dOut;
                // The service's return code is passed through unchanged; InicializaServer treats 1
                // as failure.
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures during sign-in do not throw. They return 1, a failed
                // sign-in, with the error text, which InicializaServer raises.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike most other methods here, this one leaves the type name out of the
                // COMException text.
                throw new COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes a one-element array holding an empty string. This cast sits outside
            // the try block, so any other value that is not an array fails with
            // InvalidCastException rather than COMException.
            var dIn = pDataIN is DBNull ? new object[1] { "" } : (object[])pDataIN;
            try
            {
                object[] dOut;
                var retorno = com.Generic(dIn, out dOut);
                pDataOUT = dOut;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Neither a broken channel nor a timeout reconnects here; both are reported with
                // InactivityMessage.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the type name and the text are separated by two spaces, giving
                // "System.TimeoutException", two spaces, then InactivityMessage.
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                // The cast is inside the try block, so a value that is not an array surfaces as a
                // COMException carrying the type name and the message.
                var prog = (object[])pArrPrograma;

                object[] pDataOut;
                com.BuscarPathProgramaArreglo(prog, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                // A value that is not an object array ends in the last catch, like every other
                // error not listed before it.
                var dIn = (object[])pDataIN;

                return com.GenerarRMT(dIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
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
                var dIn = (object[])pDataIN;
                com.AsignaEmpresa(dIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast happens inside the try block. The retry paths below cast again, because
                // dIn is scoped to this block.
                var dIn = (object[])pDataIN;
                object[] dOut;
                var retorno = com.EjecutarSQL(dIn, out dOut, out pStError);
                pDataOUT = dOut;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Both a broken channel and a timeout reconnect and repeat the statement once.
                // pStError and pDataOUT then come from the repeated call.
                InicializaServer();
                var dIn = (object[])pDataIN;
                object[] dOut;
                var retorno = com.EjecutarSQL(dIn, out dOut, out pStError);
                pDataOUT = dOut;
                return retorno;
                
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var dIn = (object[])pDataIN;
                object[] dOut;
                var retorno = com.EjecutarSQL(dIn, out dOut, out pStError);
                pDataOUT = dOut;
                return retorno;
            }
            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Rebuilds the channel from the last endpoint values and signs in again with the last
        /// login data. It depends on earlier calls to Set_Appserver and ProgramLogin. A login
        /// result of 1 is taken as failure and raised with its error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver first releases the old channel: it aborts the channel if it is faulted
            // and closes it otherwise, then builds a new one.
            Set_Appserver(g_host, g_port);
            // The out arguments write into the shared fields, so the error text is still available
            // for the throw below.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The values are kept so that InicializaServer can build the same channel again. Each call
        /// releases the channel in use and replaces it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Releases any previous channel before com is overwritten. On the first call com is
            // null and Dispose returns at once.
            Dispose();
            g_host = valueA;
            g_port = valueB;
            // The proxy comes from the Channel property of a ServiceWrapper built from the two
            // values. Nothing here catches errors from building it.
            com = new ServiceWrapper<ServiceReference.IKSlMetapWCF>(valueA, valueB).Channel;
        }

        public void Dispose()
        {
            // Before the first Set_Appserver there is nothing to release.
            if (com == null) return;
            // WCF channel proxies implement IClientChannel, so this cast gives access to State,
            // Abort and Close.
            var channel = (IClientChannel)com;
            // Close on a faulted channel throws CommunicationObjectFaultedException. A faulted
            // channel is therefore aborted instead, which drops it without the closing handshake.
            if (channel.State == CommunicationState.Faulted)
            {
                channel.Abort();
                return;
            }
            // Close ends the session with the service gracefully.
            channel.Close();
        }
    }
}
