/*
 * Exposes a session-based WCF service contract to COM callers as one class whose methods take
 * COM-friendly object and DBNull arguments. Set_Appserver must run first: it stores the two
 * addresses and builds the channel held in com, and ProgramLogin stores its input array in
 * g_data_in. When a call fails, InicializaServer replays both steps to rebuild the channel and log
 * in again. Each public method converts its inputs to object[] where the contract needs it, calls
 * the channel, and turns WCF exceptions into COMException. Methods differ in whether they
 * reconnect and retry and in what text the COMException carries, and Dispose closes or aborts the
 * current channel.
 */
using System;
using System.ServiceModel;
using System.Runtime;
using System.Runtime.InteropServices;



namespace AppServerBridge
{
    //----------------------------------------------------------------
    [ComVisible(true), Guid("BFE5B4F3-FF69-4CCE-A74E-514A90FF0812")]
    public interface IAppServerClient
    {
        //-----CONECTIVIDAD ENTRE CAPAS -------------
        void Set_Appserver(String direccion, String direccionAlterna);

        //----- GENERAL ----------------
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);

    }
    //----------------------------------------------------------------
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [GuidAttribute("6EAE0DCA-8AA0-49CC-84D3-9687D8D7208A")]
    [ProgIdAttribute("KBpMzpsaBD.KBpMzpsa")]
    public class AppServerClient : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy created by Set_Appserver and null until then. Calls made before
        /// Set_Appserver fail with NullReferenceException inside each method's try, so the general
        /// handler reports them as COMException.
        /// </summary>
        private ServiceReference.IAppServerContract com;
        /// <summary>
        /// Input array from the most recent ProgramLogin, which InicializaServer sends again to log
        /// in on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the re-login in InicializaServer and is not read anywhere else.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the re-login, used as the COMException message when that login returns
        /// 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Primary and alternate addresses from the last Set_Appserver call, reused by
        /// InicializaServer when it reconnects.
        /// </summary>
        private string g_direccion;
        private string g_direccionAlterna;

        /// <summary>
        /// Forwards the update delta to the service and maps a null result to DBNull.Value, so the
        /// COM caller receives a null variant rather than nothing.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                }

            }
            catch (System.ServiceModel.FaultException e)
            {
                // A fault raised by the service passes its message through without the exception
                // type name.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again and repeats the call once. An exception from
                // the repeat leaves the method unconverted, because the sibling catch clauses do
                // not cover code inside a catch block.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (System.TimeoutException)
            {
                // Timeouts get the same reconnect-and-repeat treatment here. AS_DataRequest and
                // the calls after it report timeouts with the inactivity text instead.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (System.Exception ex)
            {
                // The type name and message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by "Specified cast is not
                // valid."
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The contract takes Params as ref object[], so any COM value is first normalised into an
        /// array.
        /// </summary>
        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull becomes "", which the next step wraps as the one-element array {""}.
            if (Params is DBNull) Params = "";
            object[] paramsEnviado;
            // An array is passed through as is. Any other value is wrapped, so Params = 5 is sent
            // as {5}.
            if ((Params is object[]) && !(Params is DBNull)) paramsEnviado = (object[])Params;
            else
            {
                paramsEnviado = new Object[1];
                paramsEnviado[0] = Params;
            }
            try
            {
                // The service may change paramsEnviado through ref, but that array is not copied
                // back to the caller.
                var resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsEnviado, ref OwnerData);
                // After a successful call the caller always sees Params as "", whatever the
                // service did with it.
                Params = "";
                return resultado;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsEnviado, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                var resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsEnviado, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// throws InvalidCastException to the caller without conversion.
        /// </summary>
        public object AS_DataRequest(String ProviderName, Object Data)
        {
            object[] DataEnviada;
            if (!(Data is DBNull)) DataEnviada = (object[])Data;
            else
            {
                // DBNull is sent as the one-element array {""}.
                DataEnviada = new Object[1];
                DataEnviada[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, DataEnviada);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // On a communication failure the method reconnects, logs in again and retries
                // once. A timeout is not retried and is reported with the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataEnviada);
            }
            catch (System.TimeoutException e)
            {
                // The caller gets the inactivity text, not e.Message, here and in the other
                // handlers that append MensajeInactividad.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no input and follows the same pattern: it retries after a communication failure
        /// and reports a timeout with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// OwnerData is passed by ref to both the first call and the retry.
        /// </summary>
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded unchanged, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Does not reconnect on a communication failure. The message is reported at once, so a
        /// lost session reaches the caller here.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }

            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //--------------------------------------------------------------------
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            // The input is stored before the cast, so InicializaServer can replay the same login
            // later. The input must be an object[] or null.
            try
            {
                g_data_in = p_data_in;
                object[] pDataIn = (object[])p_data_in;
                object[] dataOut;
                // InicializaServer treats a return value of 1 from this call as a failed login.
                int retorno = com.ProgramLogin(pDataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Communication and timeout errors do not throw here: the output is a boxed 0, the
                // text goes to p_txtError, and the method returns 0. So when InicializaServer's
                // re-login cannot reach the server, it does not throw, and the caller's retry then
                // runs on the new channel.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                // Unlike the other methods, only the message is used here, without the type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        //--------------------------------------------------------------------
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            // The contract requires an array, so DBNull is replaced by {""}. Any other input must
            // already be an object[].
            object[] dataIN;

            if (pDataIN is DBNull)
            {
                dataIN = new Object[1];
                dataIN[0] = "";
            }
            else dataIN = (object[])pDataIN;



            try
            {
                object[] dataOut;
                int retorno = com.Generic(dataIN, out dataOut);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect happens here: a communication failure is reported with the
                // inactivity text, the same as a timeout.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //--------------------------------------------------------------------
        public DateTime BuscarFechaServidor()
        {
            // Returns the service's date and time with no retry.
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Type name and text are separated by two spaces here and in every handler down to
                // EjecutarSQL.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        //--------------------------------------------------------------------
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                // Sends the code to the service with no retry on failure.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        //--------------------------------------------------------------------
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument reaches the caller as a
                // COMException naming InvalidCastException.
                object[] pDataIn = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(pDataIn, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        //--------------------------------------------------------------------
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // The service's integer result is returned as is, and a non-array input is
                // reported by the general handler.
                object[] pDataIn = (object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        //--------------------------------------------------------------------
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Same conversion as GenerarRMT with no result. Communication failures and
                // timeouts are reported, not retried.
                object[] pDataIn = (object[])pDataIN;
                com.AsignaEmpresa(pDataIn);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Besides AS_ApplyUpdates, this is the only method that reconnects and retries on both
        /// communication failures and timeouts.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                int retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The try block's locals are out of scope in the catch, so the input is cast again
                // from pDataIN.
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                int retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;
                int retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        //-------------------------------------------------

        private String MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com null, so Set_Appserver must be called before any operation.
        /// </summary>
        public AppServerClient()
        {
        }

        /// <summary>
        /// Order matters here. Set_Appserver first replaces and aborts the broken channel, and
        /// ProgramLogin then logs in on the new session, which starts with no login state. Only a
        /// return value of 1 stops the retry with the server's error text. ProgramLogin reassigns
        /// g_data_in to the same value it already holds.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_direccion, g_direccionAlterna);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        
        public void Set_Appserver(String direccion, String direccionAlterna)
        {
            // The addresses are saved before the channel is built, so a later reconnect reuses
            // exactly these values.
            g_direccion = direccion;
            g_direccionAlterna = direccionAlterna;
            // Each call replaces the channel and aborts the old one, which may be broken already.
            // The contract requires a session, so a new channel carries no login state until
            // ProgramLogin runs on it again.
            var anterior = com;
            // Dispose and the next Set_Appserver cast this value to IClientChannel, so Channel
            // must return a WCF channel proxy.
            com = new KactusDiscovery.ServiceWrapper<AppServerBridge.ServiceReference.IAppServerContract>(direccion, direccionAlterna).Channel;
            if (anterior != null)
                ((System.ServiceModel.IClientChannel)anterior).Abort();
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        { }

        #region IDisposable Members

        /// <summary>
        /// Disposing before Set_Appserver has run does nothing. Only the current channel is closed;
        /// Set_Appserver has already aborted any channel that it replaced.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                var channel = (System.ServiceModel.IClientChannel)com;
                // A faulted channel is aborted because Close on a faulted WCF channel throws
                // CommunicationObjectFaultedException. A channel in any other state is closed
                // normally.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }

        #endregion
    }
}
