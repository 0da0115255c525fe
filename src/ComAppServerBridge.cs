/*
 * Exposes a WCF service to COM clients. Each public method forwards its arguments to the operation
 * of the same name on the com channel, reshapes COM variants into the object arrays the contract
 * expects, and turns most failures into COMException. Set_Appserver must run first to build the
 * channel. ProgramLogin must run before any reconnect, because InicializaServer rebuilds the
 * channel from the saved endpoint and replays the saved login payload. After a
 * CommunicationException, the IAppServer methods other than AS_Execute, and EjecutarSQL, reconnect
 * and retry once; the remaining methods only report.
 */
using System;
using System.ServiceModel;
using AppServerBridge.ServiceReference;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    /// <summary>
    /// COM clients use the Guid and ProgId to locate and create this class. AutoDual publishes a
    /// class interface built from the public members, so its layout changes whenever public members
    /// are added, removed or reordered.
    /// </summary>
    [Guid("846D258D-701C-4E4F-8C3A-D20A3FE483B2"),ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmDiSevBD.KNmDiSev")]
    
    public class ComAppServerBridge : IAppServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The service channel. It is null until Set_Appserver runs, so a call made before that
        /// throws NullReferenceException inside the try block; in most methods this reaches the
        /// general catch and becomes a COMException whose text starts with
        /// System.NullReferenceException.
        /// </summary>
        private IAppServiceWcf com;
        /// <summary>
        /// Login payload that ProgramLogin saves on every call, even one that then fails.
        /// InicializaServer passes it again when it logs in after a reconnect.
        /// </summary>
        private object g_data_in ;
        /// <summary>
        /// Receives the login output during a replay. InicializaServer treats a boxed int here as a
        /// failure marker, and only the connection and timeout branches of ProgramLogin put one
        /// there.
        /// </summary>
        private object g_data_out ;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// fails.
        /// </summary>
        private string g_Txterror ;
        /// <summary>
        /// Endpoint values kept by Set_Appserver so that InicializaServer can build a new channel
        /// to the same service.
        /// </summary>
        private string g_hostPort;
        private string g_serviceName;
        /// <summary>
        /// Inactivity text reported on timeouts and, in several methods, on connection loss. It is
        /// appended to the exception type name: directly in the AS_ methods and Generic, and after
        /// two spaces in the methods below Generic.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// COM creates the object through this parameterless constructor, which sets nothing up, so
        /// the client must call Set_Appserver next.
        /// </summary>
        public ComAppServerBridge() { }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and replays the last login.
        /// ProgramLogin must have run once before this, or a null payload is sent. A login result
        /// of 1, or a connection or timeout error (0 with p_data_out set to 0), is raised as a
        /// COMException with the error text.
        /// </summary>
        private void InicializaServer()
        {
            // A new channel replaces the old one, since a WCF channel that has faulted cannot be
            // used again.
            Set_Appserver(g_hostPort, g_serviceName);
            // The login sends g_data_in again on the new session. Example: the server is
            // unreachable, so ProgramLogin returns 0 and sets g_data_out to a boxed 0, and the is
            // int test throws with the connection error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            { throw new COMException(g_Txterror); }
        }

        /// <summary>
        /// The endpoint is saved before the channel is built. Nothing here catches, so a failure
        /// from the service wrapper reaches the COM client as it is.
        /// </summary>
        public void Set_Appserver(string hostPort, string serviceName)
        {
            this.g_hostPort = hostPort;
            this.g_serviceName = serviceName;
            com = new KactusDiscovery.ServiceWrapper<IAppServiceWcf>( hostPort, serviceName).Channel;
        }
        
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result becomes DBNull.Value, which COM interop hands to the client as a
                // Null variant rather than an empty one.
                object output = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (null == output) return System.DBNull.Value;
                return output;
            }
            catch (FaultException faultEx)
            {
                // FaultException derives from CommunicationException, so this catch must come
                // first. A fault raised by the service is reported with its own text and does not
                // trigger a reconnect.
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex) 
            {
                // The Delta is sent again on the rebuilt, logged-in channel. An exception from
                // InicializaServer or from this second call is thrown out of the catch block, so
                // the catch blocks below do not wrap it.
                InicializaServer();
                
                object output = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (null == output) return System.DBNull.Value;
                return output;
            }
            catch (TimeoutException timeOutEx)
            {
                // TimeoutException is not a CommunicationException. The server may already have
                // applied the Delta, so it is not sent again: the channel is rebuilt for the next
                // call and the timeout is reported with the inactivity message.
                InicializaServer();

                // The local com declared here hides the channel field for the rest of this block,
                // so code added here that needs the channel must use this.com.
                COMException com = new COMException(timeOutEx.GetType().FullName + Message);
                throw com;
            }
            catch (Exception ex)
            {
                // Any other exception is reported as its type name followed directly by its
                // message.
                COMException com = new COMException(ex.GetType().FullName + ex.Message);
                throw com;
            }
        }

        /// <summary>
        /// The COM client may pass Null or a single value where the contract needs a string and an
        /// object array, so both arguments are normalized before the call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A DBNull Params first becomes "" and is then wrapped below, so the service gets a
            // one-element array holding an empty string.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";

            object[] dataArray;
            // An array is passed as it is; any other value is wrapped, so Params = 5 is sent as {
            // 5 }.
            if (Params is object[])
                dataArray = (object[])Params;
            else
            {
                dataArray = new object[1];
                dataArray[0] = Params;
            }

            try
            {
                object ret =  com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataArray, ref OwnerData);
                // The ref value returned by the service stays in dataArray. The caller always
                // gets "" back in Params, never the server's parameters.
                Params = "";
                return ret;
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex) 
            {
                // The same request is sent again after reconnecting, with the already normalized
                // CommandText and dataArray. A second failure leaves the catch block unwrapped.
                InicializaServer();
                
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataArray, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException timeOutEx)
            {
                // Unlike the timeout branches of AS_ApplyUpdates and EjecutarSQL, this one sends
                // the request again on the rebuilt channel.
                InicializaServer();

                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataArray, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception e)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(e.GetType().FullName + e.Message);
                throw comEx;
            }


        
        }

        /// <summary>
        /// Data must be DBNull or an object array. The cast runs before the try block, so any other
        /// value throws InvalidCastException to the client without COMException wrapping, and null
        /// is passed on as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataArray;
            if (!(Data is System.DBNull))
                dataArray = (object[])Data;
            else
            {
                dataArray = new object[1];
                // A Null variant is sent as a one-element array holding an empty string.
                dataArray[0] = "";
            }
           
            try
            {
                return com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex) 
            {
                InicializaServer();
                // Retried once on the rebuilt channel; a failure here leaves the catch block
                // unwrapped.
                return com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (TimeoutException timeOutEx)
            {
                // No reconnect on timeout. The channel is rebuilt only when a later call to a
                // method that reconnects gets a CommunicationException.
                COMException com = new COMException(timeOutEx.GetType().FullName + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + ex.Message);
                throw com;
            }
        }

        /// <summary>
        /// Same pattern as AS_GetParams and AS_RowRequest: a fault is reported, a lost connection
        /// reconnects and retries once, and a timeout is reported with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex) 
            {
                InicializaServer();
                
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + ex.Message);
                throw com;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed straight through by ref, with no DBNull handling.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex) 
            {
                InicializaServer();
                
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + ex.Message);
                throw com;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and OwnerData go to the service unchanged, with no DBNull or array
                // conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex) 
            {
                InicializaServer();
                
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + ex.Message);
                throw com;
            }

        }

        /// <summary>
        /// Unlike the other IAppServer methods, a lost connection here is reported with the
        /// exception's own message and the channel is not rebuilt. Params and OwnerData are passed
        /// through by ref unchanged.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex) 
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(ex.Message);
                throw comEx;
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + ex.Message);
                throw com;
            }

        }
        
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead; a channel in
        /// any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        /// <summary>
        /// Returns the server's result code. On a lost connection or a timeout it returns 0 and
        /// sets p_data_out to a boxed 0 instead of throwing, and InicializaServer detects this
        /// through its is int test.
        /// </summary>
        public int ProgramLogin(
                                object p_data_in
                               ,out object p_data_out
                               ,out string p_txtError
                               )
        {
            try
            {
                // Saved before the cast and the call, so the payload is kept even when this
                // attempt fails.
                g_data_in = p_data_in;
                // A non-array argument throws InvalidCastException here, which the last catch
                // reports by message only.
                object[] dataArray = (object[])p_data_in;
                object[] outDataArray;
                int intRes;
                intRes = com.ProgramLogin(dataArray, out outDataArray, out p_txtError);
                p_data_out = outDataArray;
                return intRes;
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException timeOutEx)
            {
                p_data_out = 0;
                p_txtError = timeOutEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike most methods, this one does not add the type name to the message.
                System.Runtime.InteropServices.COMException comEx = new COMException(ex.Message);
                throw comEx;
            }

        }

        /// <summary>
        /// pDataIN must be DBNull or an object array. The cast runs outside the try block, so
        /// another type throws InvalidCastException unwrapped. There is no reconnect: a lost
        /// connection is reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataArray;
            if (pDataIN is System.DBNull)
            {
                dataArray = new object[1];
                dataArray[0] = "";
            }
            else
                dataArray = (object[])pDataIN;
            
            try
            {
                object[] outDataArray;
                int intRes;
                intRes = com.Generic(dataArray, out outDataArray);
                pDataOUT = outDataArray;
                return intRes;
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                COMException com = new COMException(ex.GetType().FullName + Message);
                throw com;
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + ex.Message);
                throw com;
            }
        }

        /// <summary>
        /// Each method from here to the end reports failures as the type name, two spaces and a
        /// message, and none of them reconnects except EjecutarSQL.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw com;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                 com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw com;
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The array cast is inside the try block, so a wrong argument type comes back as a
                // COMException starting with System.InvalidCastException.
                object[] dataArray = (object[])pArrPrograma;
                object[] outDataArray;
                com.BuscarPathProgramaArreglo(dataArray, pStParams, pStTipUsua, pStCodUsua, out outDataArray);
                pDataOUT = outDataArray;
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw com;
            }
        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // As in BuscarPathProgramaArreglo, the cast sits inside the try block; the
                // service's integer result is returned unchanged.
                object[] dataArray = (object[])pDataIN;
                return com.GenerarRMT(dataArray);
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw com;
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                // The cast is inside the try block here too, so a non-array argument is reported
                // as a COMException.
                object[] dataArray = (object[])pDataIN;
                com.AsignaEmpresa(dataArray);
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (TimeoutException timeOutEx)
            {
                COMException com = new COMException(timeOutEx.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw com;
            }
        }

        /// <summary>
        /// After a connection failure this reconnects, logs in again and resends the same statement
        /// once. A second failure escapes from the catch block unwrapped. After a timeout it
        /// reconnects and logs in again but reports the timeout, as the server may already have
        /// run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A wrong argument type fails here and is reported by the last catch, not by the
                // reconnect branch.
                object[] dataArray = (object[])pDataIN;
                object[] outDataArray;
                int intRes;
                intRes = com.EjecutarSQL(dataArray, out outDataArray, out pStError);
                pDataOUT = outDataArray;
                return intRes;
            }
            catch (FaultException faultEx)
            {
                System.Runtime.InteropServices.COMException comEx = new COMException(faultEx.Message);
                throw comEx;
            }
            catch (CommunicationException ex)
            {
                InicializaServer();

                // The array from the try block is out of scope here, so pDataIN is cast again for
                // the retry.
                object[] dataArray = (object[])pDataIN;
                object[] outDataArray;
                int intRes;
                intRes = com.EjecutarSQL(dataArray, out outDataArray, out pStError);
                pDataOUT = outDataArray;
                return intRes;
            }
            catch (TimeoutException timeOutEx)
            {
                // If InicializaServer itself fails, its exception escapes in place of the timeout
                // report.
                InicializaServer();
                
                COMException com = new COMException(timeOutEx.GetType().FullName + "  " + Message);
                throw com;
            }
            catch (Exception ex)
            {
                COMException com = new COMException(ex.GetType().FullName + "  " + ex.Message);
                // Any other failure, including a wrong argument type from the cast above, is
                // reported here.
                throw com;
            }
        }
    }
}
