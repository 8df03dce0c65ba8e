/*
 * Exposes a remote service to COM clients by forwarding each service method's arguments to the
 * channel held in com and turning replies and failures into COM-friendly shapes. Set_Appserver
 * must run first: it builds the channel and remembers the server and port. ProgramLogin then keeps
 * its input so that InicializaServer can rebuild the channel and log in again. AS_ApplyUpdates,
 * AS_GetRecords and EjecutarSQL retry once after a communication error or timeout; the other AS_
 * methods except AS_Execute retry only after a communication error; every other failure becomes a
 * COMException. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmCnObrBD.ServiceReference;
using KactusDiscovery;

namespace KNmCnObrBD
{
    /// <summary>
    /// AutoDual makes COM generate a dual class interface from all public members, so clients can
    /// bind either late or early; COM clients create the class by the ProgId.
    /// </summary>
    [ComVisible(true)]
    [Guid("1408CD59-CF82-4932-BDFB-5F66754122C9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCnObrBD.KNmCnObr")]
    public class KNmCnObr : IComBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy created by Set_Appserver and replaced on every reconnect. It is null until
        /// then, so a service call made first throws NullReferenceException, which the general
        /// catch turns into a COMException whose text begins with that type name.
        /// </summary>
        private ServiceReference.IKNmCnObrWCF com;

        /// <summary>
        /// Input from the last ProgramLogin call, kept so that InicializaServer can replay the same
        /// login after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the outputs of the replayed login; g_Txterror becomes
        /// the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;
        /// <summary>
        /// Spanish text saying the idle time was exceeded and asking the user to log in again. Most
        /// handlers send it in place of the exception's own message on timeouts, and some also on
        /// communication errors.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// When the service returns null, the method returns DBNull.Value instead, so the COM
        /// caller gets a Null value rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                return result == null ? DBNull.Value : result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // above the next one; otherwise service-side faults would trigger a reconnect and
                // retry instead of reaching the caller.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After reconnecting and logging in again, the call is repeated once. If the
                // repeat throws, the exception leaves the method unwrapped, because sibling catch
                // blocks of one try do not catch each other's exceptions.
                this.InicializaServer();
                var result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own handler to
                // get the same reconnect-and-retry.
                this.InicializaServer();
                var result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                return result == null ? DBNull.Value : result;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a COMException whose text is the full type name
                // followed directly by the message, with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }
        /// <summary>
        /// Arguments are normalized because the contract takes Params as object[]. A null
        /// CommandText becomes "", and DBNull Params becomes "" and is then wrapped like any
        /// non-array value. For example, Params = 5 goes out as {5}, DBNull goes out as {""}, and
        /// an object[] passes unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] mParams;
            if (Params is object[])
            {
                mParams = (object[])Params;
            }
            else
            {
                mParams = new object[1];
                mParams[0] = Params;
            }
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                // Params is reset to "" after the call, so the caller never sees the array the
                // service may return through ref; RecsOut and OwnerData do flow back.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// throws InvalidCastException straight to the caller instead of a COMException. DBNull is
        /// sent as the one-element array {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] mData;
            if (!(Data is DBNull))
            {
                mData = (object[])Data;
            }
            else
            {
                mData = new object[1];
                mData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, mData);
            }
            catch (System.ServiceModel.FaultException ex)
            { 
                throw new System.Runtime.InteropServices.COMException(ex.Message); 
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors are retried here; a timeout is reported as the type
                // name followed by the inactivity Message.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, mData);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// AS_GetProviderNames, AS_GetParams and AS_RowRequest follow the same pattern as
        /// AS_DataRequest: one reconnect-and-retry on a communication error, and timeouts reported
        /// with Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// AS_Execute never reconnects; communication errors surface as COMException with their own
        /// message, like service faults.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// p_data_in is stored before the call so that a later reconnect replays the same input. It
        /// must be an object[] or null; the cast sits inside the try, so another type becomes a
        /// COMException carrying only the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                int Result = com.ProgramLogin((object[])p_data_in, out object[] mp_data_out, out p_txtError);
                p_data_out = mp_data_out;

                return Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication errors and timeouts do not throw here; the method returns 0 with
                // the text in p_txtError and a boxed 0 in p_data_out. When InicializaServer's
                // replayed login hits one of these, 0 is not 1, so the caller's retry still goes
                // ahead.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

        }
        /// <summary>
        /// DBNull input becomes {""}, and anything else is cast to object[] before the try, so a
        /// wrong type escapes as InvalidCastException. Generic does not retry; both communication
        /// errors and timeouts report the type name plus Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] mpDataIN;
            if (pDataIN is DBNull)
            {
                mpDataIN = new object[1];
                mpDataIN[0] = "";
            }
            else
            {
                mpDataIN = (object[])pDataIN;
            }
            try
            {
                int result = this.com.Generic(mpDataIN, out object[] mpDataOUT);
                pDataOUT = mpDataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// BuscarFechaServidor and the four methods after it never reconnect. Each failure becomes
        /// a COMException with two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// pArrPrograma is cast inside the try, so a wrong type surfaces as a COMException naming
        /// InvalidCastException. The out array is handed back typed as object for COM.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] mpDataOUT);
                pDataOUT = mpDataOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Like AS_ApplyUpdates, this retries once after a communication error or timeout. The
        /// retry casts pDataIN again, and a failure in the retry escapes unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                int Result = com.EjecutarSQL((object[])pDataIN, out object[] mpDataOUT, out pStError);
                pDataOUT = mpDataOUT;

                return Result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                int Result = com.EjecutarSQL((object[])pDataIN, out object[] mpDataOUT, out pStError);
                pDataOUT = mpDataOUT;
                
                return Result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                int Result = com.EjecutarSQL((object[])pDataIN, out object[] mpDataOUT, out pStError);
                pDataOUT = mpDataOUT;
                
                return Result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        public KNmCnObr()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved server and port, then replays the saved login; a
        /// result of 1 counts as failure and is thrown with the service's error text. The replay
        /// goes through ProgramLogin, which stores g_data_in again with the same value.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_Servidor, g_Puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Saves the endpoint for later reconnects and replaces com with the Channel of a new
        /// ServiceWrapper built for that server and port.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;
            com = new ServiceWrapper<IKNmCnObrWCF>(pStServidor, pStPuerto).Channel;        
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; a channel in
        /// any other state gets a graceful Close.
        /// </summary>
        public void Dispose()
        {            
            if (this.com != null)
            {
                var channel = (System.ServiceModel.IClientChannel)this.com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();

                }
                else
                {
                    channel.Close();
                }
            }
        }
    }


    /// <summary>
    /// Dual COM interface listing Set_Appserver and the service operations without the AS_ prefix.
    /// KNmCnObr implements it with the same names and signatures.
    /// </summary>
    [ComVisible(true), Guid("930627C1-1292-4DED-8013-1E3FF006E76A")]
    public interface IComBridge
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
