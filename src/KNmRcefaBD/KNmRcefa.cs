/*
 * Lets COM clients call a remote service through a channel proxy: each public method forwards its
 * arguments and turns failures into COMException. COM arguments typed as object are cast to object
 * arrays, and DBNull or null inputs become empty strings or a one-element array first.
 * Set_Appserver must run before anything else, because it creates the channel, and ProgramLogin
 * records the login input that InicializaServer replays. On a CommunicationException several
 * methods call InicializaServer, which rebuilds the channel and logs in again, then repeat the
 * call once; the others report the failure with the idle-timeout text. Dispose closes the channel,
 * or aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
namespace KNmRcefaBD
{
    /// <summary>
    /// AutoDual gives COM clients a dual class interface, so the methods can be bound early or
    /// late; the Guid and ProgId are how COM finds this class.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("95E99B53-EECE-408D-85FD-64E34C1A8222")]
    [ProgId("KNmRcefaBD.KNmRcefa")]
    public class KNmRcefa : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a call before that throws NullReferenceException inside
        /// the try, and the general catch reports it as a COMException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Idle-timeout notice placed after the exception type name, with no separator in the AS_
        /// methods and with two spaces in the later ones.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved by each ProgramLogin call, so InicializaServer can log in again with
        /// the same data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Set by the relogin in InicializaServer; a boxed int here is the 0 that ProgramLogin
        /// writes on a transport failure, and it marks the relogin as failed.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the relogin, used as the COMException message when that relogin fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Stored by Set_Appserver so InicializaServer can rebuild the channel to the same
        /// endpoint.
        /// </summary>
        private string g_server;
        private string g_port;

        //------------------------------ IAppServer -----------------------------------
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object LvarResult;

            try
            {
                LvarResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced with DBNull.Value so the COM caller receives a Null
                // variant rather than an empty one.
                if (LvarResult == null) { LvarResult = System.DBNull.Value; }
                return LvarResult;
            }
            catch (FaultException ex) //ENTRA CUANDO HAY UN ERROR EN EL SERVIDOR, SE MANDA EL TEXTO COMO COMError
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the reconnect branch, or server faults would set off a relogin and a
                // resend.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)//ENTRA SI HA SUPERADO EL TIEMPO DE INACTIVIDAD
            {
                InicializaServer();
                // Only one retry: a failure here is not caught by the catches below, so it leaves
                // the method as its own exception type, not a COMException.
                LvarResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (LvarResult == null) { LvarResult = System.DBNull.Value; }
                return LvarResult;
            }
            catch (TimeoutException ex) //ENTRA CUANDO TARDA UN LARGO PERÍODO DE TIEMPO LA RESPUESTA
            {
                // The server may have applied the delta already, so it is not sent again; the
                // session is rebuilt and the timeout reported.
                InicializaServer();
                // The type name and the notice are joined with no space, e.g.
                // "System.TimeoutException" followed straight by the text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) //OTROS ERRORES NO CONTEMPLADOS
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }

            object[] objParams;
            // An array is passed through as it is; a single value is wrapped, so Params 5 is sent
            // as {5} and a DBNull as {""}.
            if (Params is object[]) objParams = (object[])Params;
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }

            object LvarResult;

            try
            {
                LvarResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // The caller's Params always comes back as an empty string; whatever the service
                // writes into objParams is not copied back.
                Params = "";
                return LvarResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                LvarResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return LvarResult;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also reconnects and repeats the
                // request.
                InicializaServer();
                LvarResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return LvarResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] RData;
            // Data must be an object array or DBNull. The cast runs before the try, so another
            // type surfaces as InvalidCastException, while null passes through as a null array.
            if (!(Data is DBNull)) RData = (object[])Data;
            else
            {
                // DBNull is sent as the one-element array {""}.
                RData = new object[1];
                RData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, RData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, RData);
            }
            catch (TimeoutException ex)
            {
                // Unlike GetRecords, a timeout here is not retried; it is reported with the
                // idle-timeout text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Follows the same pattern: faults pass on their message, transport failures reconnect and
        /// retry once, and timeouts report the notice.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return  com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref, so a value the service writes into it reaches the COM
        /// caller, including on the retried call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are forwarded untouched; only the error handling is added.
        /// </summary>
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
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A transport failure here is neither retried nor followed by a reconnect; its own message
        /// is passed on, so the channel stays as it was.
        /// </summary>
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
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //------------------------------ KNmRcefa -----------------------------------

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so even a login that fails becomes the one
                // InicializaServer later replays.
                g_data_in = p_data_in;
                object[] pDataOUT;
                // p_data_in must be an object array; a failed cast reaches the general catch and
                // is reported with its message alone.
                int LvarResult = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return LvarResult;
            }
            catch (FaultException ex) //ENTRA CUANDO HAY UN ERROR EN EL SERVIDOR, SE MANDA EL TEXTO COMO COMError
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)//ENTRA SI HA SUPERADO EL TIEMPO DE INACTIVIDAD
            {
                // Transport failures during login are returned as 0 plus text rather than thrown;
                // InicializaServer tells them from a login by the data out being 0.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex) //ENTRA CUANDO TARDA UN LARGO PERÍODO DE TIEMPO LA RESPUESTA
            {
                // A timeout is handled like a transport failure: 0 is returned with the text, and
                // nothing is thrown.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex) //OTROS ERRORES NO CONTEMPLADOS
            {
                // Unlike the other methods, the type name is left out of this message.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lvarData;
            // DBNull becomes {""}; any other input must be an object array, and since the cast
            // runs before the try, a wrong type escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                lvarData = new object[1];
                lvarData[0] = "";
            }
            else lvarData = (object[])pDataIN;

            try
            {
                object[] pDataOUT_New;
                int LvarResult = com.Generic(lvarData, out pDataOUT_New);
                pDataOUT = pDataOUT_New;
                return LvarResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            } 
            catch (CommunicationException ex)
            {
                // Generic does not reconnect; transport failures and timeouts both raise the
                // notice after the type name.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                // From here on, the type name and the text are joined by two spaces.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // No retry in this method, so a lost session shows up only as the notice.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                object[] pDataOUT_New;
                // The array cast runs inside the try, so a wrong input type ends in the general
                // catch with the type name in the message.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_New);
                pDataOUT = pDataOUT_New;
            }
            catch (FaultException ex)
            {
                 throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // pDataIN must be an object array; the integer result of the service is returned
                // as it is.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // The same pattern applies: no retry, and each failure becomes a COMException.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                object[] pDataOUT_New;
                int LvarResult = com.EjecutarSQL((object[])pDataIN, out pDataOUT_New,out pStError);
                pDataOUT = pDataOUT_New;
                return LvarResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After a transport failure the session is rebuilt and the statement is sent once
                // more, with the same input cast again.
                InicializaServer();
                object[] pDataOUT_New;
                int LvarResult = com.EjecutarSQL((object[])pDataIN, out pDataOUT_New, out pStError);
                pDataOUT = pDataOUT_New;
                return LvarResult;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement already, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds the channel from the last endpoint values and logs in again with the last login
        /// input. Set_Appserver and ProgramLogin must have run first. A login result of 1, or a
        /// transport failure of the login, is raised as a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel and creates a new one from the stored server
            // and port.
            Set_Appserver(g_server, g_port);
            // Example: a relogin that returns 1 throws with its error text. A relogin that loses
            // the transport returns 0 but sets g_data_out to the boxed 0, so the is int test
            // throws with the transport message. A FaultException from the relogin leaves
            // ProgramLogin as a COMException.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;
            // The channel that is replaced, on a reconnect a dead one, is aborted so it is not left open.
            if (com != null) ((IClientChannel)com).Abort();
            // The proxy is taken from the wrapper's Channel; the IClientChannel casts above and in
            // Dispose depend on that proxy implementing it.
            com = new KactusDiscovery.ServiceWrapper<IAppServerService>(server, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Dispose does not set com to null, so calls made after it still go to the old channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted and a healthy
                // one is closed in the normal way.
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
