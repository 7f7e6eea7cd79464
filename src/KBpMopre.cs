/*
 * Exposes a session-based WCF service to COM clients as a Midas.IAppServer plus extra operations,
 * forwarding the data calls to the channel held in com and rethrowing service errors as
 * COMException. Callers run Set_Appserver first, which builds the channel, and then ProgramLogin,
 * whose input is kept in g_data_in. The contract requires a session, so a dropped connection loses
 * the login; InicializaServer rebuilds the channel from the stored address and service name and
 * replays that login. Some methods call it and retry once on a CommunicationException, while
 * others only rethrow. An exception inside a retry is not caught again, so it reaches the caller
 * unwrapped.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KBpMopreBD.ServiceReference;

namespace KBpMopreBD
{
    /// <summary>
    /// AutoDual makes COM generate a dual class interface, so the public AS_ methods can be called
    /// through the class even though IKBpMopre does not list them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9B37CD55-6DB3-4334-A1B2-59B20C9CBE06")]
    [ProgId("KBpMopreBD.KBpMopre")]
    public class KBpMopre : IKBpMopre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Inactivity text placed after the exception's full type name in timeout and connection
        /// messages. For example, a timeout in AS_DataRequest reports "System.TimeoutException"
        /// joined directly to this text, while BuscarFechaServidor and the methods after it put two
        /// spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current channel, null until Set_Appserver runs. Any forwarded call made before that
        /// throws a NullReferenceException inside its try block, and the general catch turns it
        /// into a COMException.
        /// </summary>
        private IKBpMopreWCF com;
        /// <summary>
        /// g_data_in keeps the last login input for InicializaServer to replay; g_data_out receives
        /// output only from that replayed login, not from the caller's own ProgramLogin.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_direccion and g_servicio hold the last arguments to Set_Appserver, so InicializaServer
        /// can rebuild the channel with the same values.
        /// </summary>
        private string g_Txterror, g_direccion, g_servicio;

        /// <summary>
        /// COM creates the object through this parameterless constructor, so com stays null and
        /// Set_Appserver must be called before anything else.
        /// </summary>
        public KBpMopre()
        {
        }

        /// <summary>
        /// Reconnects after a dropped session: it builds a new channel from the stored address and
        /// service, then replays the stored login. Only a ProgramLogin result of 1 becomes a
        /// COMException carrying the server's error text. ProgramLogin returns 0 on connection and
        /// timeout failures, so those cases do not throw here, and the caller's retry then runs on
        /// the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_direccion,g_servicio);
            if (ProgramLogin(g_data_in,out g_data_out,out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        //------------------IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;

            try
            {
                // The CommunicationException path below calls this again after InicializaServer. If
                // the first call got as far as the server before the connection dropped, the delta
                // may be applied twice.
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result from the service is returned as DBNull.Value, which a COM client
                // receives as a null variant instead of an empty reference.
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above the next one. If the order were swapped, service faults would trigger a
                // reconnect and a retry instead of being reported. Faults keep only their message,
                // with no type name.
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // The same Delta, MaxErrors and OwnerData are sent on the new channel, and a null
                // result is mapped to DBNull as on the first attempt.
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (resultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (TimeoutException timeoutexce)
            {
                // The server may still apply the delta, so it is not sent again.
                InicializaServer();
                // The channel is rebuilt so the next call can use it, but this call still ends in
                // an error that the client must handle.
                throw new COMException(timeoutexce.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                // Any other exception becomes a COMException whose message starts with the
                // exception's full type name, for example an InvalidCastException raised by the
                // service proxy.
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params is replaced by an empty string, which the next step wraps in a
            // one-element array, so the service receives { "" }.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] pDataIn;
            // The service contract takes object[], so an existing array is sent as it is and any
            // other value is wrapped. For example, Params = 5 is sent as { 5 }.
            if (Params is object[] && !(Params is System.DBNull))
            {
                pDataIn = (object[])Params;
            }
            else
            {
                pDataIn = new object[1];
                pDataIn[0] = Params;
            }


            object resultado;

            try
            {
                // The service may replace pDataIn through ref, but that array is never handed back
                // to the caller, because Params is overwritten right after the call.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIn, ref OwnerData);
                Params = ""; /*Es sacado el cache del cursor*/
                return resultado;
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // Repeats the read on the new channel with the same CommandText, pDataIn and
                // OwnerData that the failed attempt used.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIn, ref OwnerData);
                Params = ""; /*Es sacado el cache del cursor*/
                return resultado;
            }
            catch (TimeoutException timeoutexce)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIn, ref OwnerData);
                Params = ""; /*Es sacado el cache del cursor*/
                return resultado;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pDataIn;
            // Any Data other than DBNull must already be an object[]. The cast runs before the try
            // block, so another type reaches the caller as a raw InvalidCastException instead of a
            // COMException. DBNull is sent as { "" }.
            if (!(Data is System.DBNull))
            {
                pDataIn = (object[])Data;
            }
            else
            {
                pDataIn = new object[1];
                pDataIn[0] = "";
            }


            try
            {
                return com.AS_DataRequest(ProviderName, pDataIn);
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // The request is sent once more on the rebuilt channel; an exception from this
                // second call is not wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pDataIn);
            }
            catch (TimeoutException timeoutexce)
            {
                // For a timeout this method does not retry. It reports the inactivity message
                // instead, while AS_GetRecords reconnects and retries on a timeout.
                throw new COMException(timeoutexce.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Uses the same pattern as AS_DataRequest: one reconnect and retry for a dropped
        /// connection, and the inactivity message for a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                InicializaServer();
                // The retry passes OwnerData by ref again, so the caller sees only the value set
                // by the call that succeeds.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                InicializaServer();
                // The Row and RequestType values are forwarded unchanged on both attempts; this
                // wrapper does not inspect them.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // AS_Execute never reconnects. A dropped connection is reported with only the
                // exception's message, and the channel is rebuilt only when a later method that
                // does reconnect runs into the failure.
                throw new COMException(comexce.Message);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        //-------- Funciones
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so InicializaServer can replay
                // this login later even when this attempt fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other value throws an InvalidCastException,
                // which the last catch rethrows as a COMException with only its message.
                object[] pDataIN = (object[])p_data_in; /*Conversion de DATOS PARA WEB SERVICE*/
                object[] pDataOUT;
                
                // The return value and both out values come straight from the service.
                // InicializaServer treats a return of 1 as a failed login.
                int respuesta = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);

                p_data_out = pDataOUT; /*Convierto para poder entregrar la informacion que es del tipo object y que en este caso es un ARRAY*/
  
                return respuesta;
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // Connection failures and timeouts do not throw here. The caller gets 0, a boxed
                // integer 0 in p_data_out, and the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = comexce.Message;
                return 0;
            }
            catch (TimeoutException timeoutexce)
            {
                p_data_out = 0;
                p_txtError = timeoutexce.Message;
                return 0;
            }
            catch (Exception exc)
            {
                // Unlike most other methods, the message here has no type name in front of it.
                throw new COMException(exc.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIn;

            // DBNull becomes { "" }. Any other value must be an object[], and the cast is outside
            // the try block, so a wrong type reaches the caller as a raw InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                pDataIn = new object[1];
                pDataIn[0] = "";
            }
            else
            {
                pDataIn = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                int respuesta = com.Generic(pDataIn,out pDataOut);

                pDataOUT = pDataOut; /*Convierto para poder entregrar la informacion que es del tipo object y que en este caso es un ARRAY*/

                return respuesta;
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // Generic does not reconnect; both connection failures and timeouts report the
                // inactivity text after the exception's type name.
                throw new COMException(comexce.GetType().FullName + Message);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // BuscarFechaServidor, ActualizarSalidas, BuscarPathProgramaArreglo, GenerarRMT
                // and AsignaEmpresa do not reconnect, so a dropped session stays unusable until
                // another method rebuilds it or Set_Appserver runs again.
                throw new COMException(comexce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                throw new COMException(comexce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a pArrPrograma that is not an object[] is
                // reported as a COMException starting with System.InvalidCastException. The three
                // strings are passed through unchanged.
                object[] pDataIn = (object[])pArrPrograma;
                object[] pDataOut;


                com.BuscarPathProgramaArreglo(pDataIn,pStParams,pStTipUsua,pStCodUsua,out pDataOut);

                pDataOUT = pDataOut; /*Convierto para poder entregrar la informacion que es del tipo object y que en este caso es un ARRAY*/

            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                throw new COMException(comexce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;

                // The service's integer result is returned unchanged; no value is treated as an
                // error here.
                return com.GenerarRMT(pDataIn);
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                throw new COMException(comexce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, a non-array input is caught by the last catch and reported as
                // a COMException.
                object[] pDataIn = (object[])pDataIN;

                com.AsignaEmpresa(pDataIn);
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                throw new COMException(comexce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutexce)
            {
                throw new COMException(timeoutexce.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;

                int respuesta = com.EjecutarSQL(pDataIn, out pDataOut,out pStError);

                pDataOUT = pDataOut; /*Convierto para poder entregrar la informacion que es del tipo object y que en este caso es un ARRAY*/

                return respuesta;
            }
            catch (System.ServiceModel.FaultException serexc)
            {
                throw new COMException(serexc.Message);
            }
            catch (CommunicationException comexce)
            {
                // After reconnecting, the statement is sent a second time. If the first attempt
                // reached the server before the connection dropped, the statement runs twice.
                InicializaServer();
                // The try block's locals are out of scope in a catch, so the input is cast again
                // into new locals.
                object[] pDataIn = (object[])pDataIN;
                object[] pDataOut;

                int respuesta = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);

                pDataOUT = pDataOut; /*Convierto para poder entregrar la informacion que es del tipo object y que en este caso es un ARRAY*/

                return respuesta;
            }
            catch (TimeoutException timeoutexce)
            {
                // The server may still be running the statement, so it is not run again.
                InicializaServer();
                throw new COMException(timeoutexce.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Replaces the channel, aborting the old one so its connection and session are released.
        /// </summary>
        public void Set_Appserver(string direccion, string servicio)
        {
            // The values are stored before the channel is built, so InicializaServer reuses them
            // even if building the channel throws.
            g_direccion = direccion;
            g_servicio = servicio;

            // The cast assumes the channel from ServiceWrapper also implements IClientChannel.
            // Abort does not throw on a faulted channel, and any login held by the old session is
            // lost, so ProgramLogin must run again on the new channel.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // No login happens here. A caller that switches servers must call ProgramLogin next;
            // InicializaServer does this by itself after a reconnect.
            com = new ServiceWrapper<IKBpMopreWCF>(direccion, servicio).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // com can still be null if Set_Appserver never ran, and then there is nothing to
            // release.
            if (com != null)
            {
                // A faulted channel is aborted because calling Close on it would throw; a healthy
                // channel is closed so its session ends normally.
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
    }
}
