/*
 * Exposes a COM class that relays its data operations to a WCF service channel and turns failures
 * into COMException for the COM caller. Set_Appserver must run first, because it stores the server
 * and port and opens the channel that every other operation uses. ProgramLogin then stores the
 * login input. With those stored values, InicializaServer can rebuild the channel and replay the
 * login when a communication or timeout error interrupts some operations, which then retry the
 * call once. In some methods a DBNull input becomes a one-element array holding an empty string
 * before it is forwarded.
 */
using System;


using System.Runtime.InteropServices;

using Midas;



namespace KBiRexlaBD

{
    /// <summary>
    /// Registered for COM with a fixed class GUID and ProgId. AutoDual generates a class interface
    /// from the public members, and IAppServer is implemented alongside IKBiRexla so the same
    /// object also answers the AS_ provider calls.
    /// </summary>
    [Guid("796A5DFC-959F-445C-BE37-4D82A5A455ED")]

    [ProgId("KBiRexlaBD.KBiRexla")]

    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]

    public class KBiRexla : IKBiRexla, IAppServer, IDisposable

    {

        /// <summary>
        /// Client channel for the service contract. It stays null until Set_Appserver runs, so a
        /// call made earlier fails inside its try and reaches the caller as a COMException naming
        /// NullReferenceException.
        /// </summary>
        private ServiceReference.IKBiRexlaWCF com;



        /// <summary>
        /// Inactivity text added after the exception type name when some methods report a timeout,
        /// or a communication failure they do not retry.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";



        /// <summary>
        /// Does no setup, so no channel exists until Set_Appserver is called.
        /// </summary>
        public KBiRexla()

        {

        }



        /// <summary>
        /// Rebuilds the channel from the stored server and port and replays whatever input
        /// ProgramLogin last stored. ProgramLogin returns 1 on a server-reported failure and also
        /// on its own communication or timeout failure. Either way, the 1 becomes a COMException
        /// carrying the error text, so a failed reconnect aborts the retry in the calling method.
        /// </summary>
        private void InicializaServer()

        {

            Set_Appserver(g_servidor, g_puerto);



            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)

            {

                throw new COMException(g_Txterror);

            }

        }



        /// <summary>
        /// Forwards a delta to the server. A null result is returned as DBNull.Value, which COM
        /// interop marshals as a null variant rather than an empty one. Communication and timeout
        /// failures rebuild the session and retry once.
        /// </summary>
        public object AS_ApplyUpdates(System.String ProviderName, Object Delta, System.Int32 MaxErrors, out System.Int32 ErrorCount, ref Object OwnerData)

        {

            try

            {

				object data_result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (data_result == null)

                {

                    return DBNull.Value;

                }

                else

                {

                    return data_result;

                }

            }

            catch (System.ServiceModel.FaultException error)

            {

                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the retry handler below. A fault reported by the server is passed on
                // with its own message and never retried.
                throw new COMException(error.Message);

            }



            catch (System.ServiceModel.CommunicationException ex)

            {

                // Retry path: the channel is rebuilt and the call repeated once. If the repeat
                // fails, its exception leaves the method unwrapped, because an exception thrown
                // inside a catch block is not caught by the sibling handlers.
                InicializaServer();



                object data_result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out   ErrorCount, ref OwnerData);

                if (data_result == null)

                {

                    return DBNull.Value;

                }

                else

                {

                    return data_result;

                }

            }

            catch (System.TimeoutException t_ex)

            {

                InicializaServer();



                object data_result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out   ErrorCount, ref OwnerData);

                if (data_result == null)

                {

                    return DBNull.Value;

                }

                else

                {

                    return data_result;

                }



            }

            catch (Exception ex)

            {

                // The COMException text is the exception type name followed directly by its
                // message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }



        public object AS_GetRecords(System.String ProviderName, System.Int32 Count, out System.Int32 RecsOut, System.Int32 Options, System.String CommandText, ref Object Params, ref Object OwnerData)

        {

            // The service receives an empty string rather than null as the command text.
            if (CommandText == null)

                CommandText = "";



            // DBNull is replaced here first, so the wrapping below turns it into a one-element
            // array holding an empty string.
            if (Params is DBNull)

                Params = "";



            Object[] prIn;

            // An array passes through unchanged and any other single value is wrapped. For
            // example, Params = 5 becomes {5}, and DBNull, already turned into "", becomes {""}.
            if (Params is Object[] && !(Params is DBNull))

                prIn = (Object[])Params;

            else

            {

                prIn = new Object[1];

                prIn[0] = Params;

            }



            try

            {

				object data_result = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref prIn, ref OwnerData);

                // The caller's Params is reset to an empty string after the call, so values the
                // service wrote back into prIn are not returned through it.
                Params = "";

                return data_result;

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }



            catch (System.ServiceModel.CommunicationException ex)

            {



                // Same single retry after rebuilding the session as in AS_ApplyUpdates, with the
                // same wrapped parameter array.
                InicializaServer();

                object data_result = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref prIn, ref OwnerData);

                Params = "";

                return data_result;

            }

            catch (System.TimeoutException t_ex)

            {

                InicializaServer();

                object data_result = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref prIn, ref OwnerData);

                Params = "";

                return data_result;

            }



            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }



        }



        public object AS_DataRequest(System.String ProviderName, Object Data)

        {

            Object[] prIn;

            // Any value other than DBNull must already be an Object[]. The cast sits outside the
            // try, so a mismatched value raises InvalidCastException to the caller without
            // COMException wrapping.
            if (!(Data is DBNull))

                prIn = (Object[])Data;

            else

            {

                prIn = new Object[1];

                prIn[0] = "";

            }



            try

            {

                return com.AS_DataRequest(ProviderName, prIn);

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }



            catch (System.ServiceModel.CommunicationException ex)

            {

                // A communication failure rebuilds the session and repeats the request once.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, prIn);

            }



            catch (System.TimeoutException t_ex)

            {

                // Unlike the communication case, a timeout is not retried here. The caller gets
                // the type name followed by the inactivity text.
                throw new COMException(t_ex.GetType().FullName + Message);

            }



            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }



        }



        /// <summary>
        /// Follows the AS_DataRequest pattern: one retry after a communication failure, none after
        /// a timeout.
        /// </summary>
        public object AS_GetProviderNames()

        {

            try

            {

                return com.AS_GetProviderNames();

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }



            catch (System.ServiceModel.CommunicationException ex)

            {

                InicializaServer();

                return com.AS_GetProviderNames();

            }



            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + Message);

            }

            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }



        /// <summary>
        /// Same retry rules as AS_GetProviderNames. OwnerData travels by reference to the service
        /// and back.
        /// </summary>
        public object AS_GetParams(System.String ProviderName, ref Object OwnerData)

        {

            try

            {

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException ex)

            {

                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }



            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + Message);

            }



            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }



        /// <summary>
        /// Same retry rules as AS_GetProviderNames, with Row forwarded as received.
        /// </summary>
        public object AS_RowRequest(System.String ProviderName, Object Row, System.Int32 RequestType, ref Object OwnerData)

        {

            try

            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }



            catch (System.ServiceModel.CommunicationException ex)

            {

                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }



            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + Message);

            }



            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }



        }



        public void AS_Execute(System.String ProviderName, System.String CommandText, ref Object Params, ref Object OwnerData)

        {

            try

            {

                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }



            catch (System.ServiceModel.CommunicationException ex)

            {

                // AS_Execute never retries. A communication failure is reported with its own
                // message only, with neither the type name nor the inactivity text.
                throw new COMException(ex.Message);

            }



            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + Message);

            }



            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }



        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)

        {

            try

            {

                // The input is stored before the cast and the call, so InicializaServer replays
                // this exact value even when this attempt fails.
                g_data_in = p_data_in;



                Object[] datos_in = (Object[])p_data_in;



                Object[] l_datos_out;



                Int32 ReturnValue;



                // The server's return value is passed through unchanged, and InicializaServer
                // treats 1 as a failed login.
                ReturnValue = com.ProgramLogin(datos_in, out l_datos_out, out p_txtError);



                p_data_out = l_datos_out;



                return ReturnValue;

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }



            catch (System.ServiceModel.CommunicationException ex)

            {

                // Communication and timeout failures do not throw here. The caller gets 1, a boxed
                // 0 as output data and the exception message, which is the failure code
                // InicializaServer checks.
                p_data_out = 0;

                p_txtError = ex.Message;



                return 1;

            }



            catch (System.TimeoutException t_ex)

            {

                p_data_out = 0;

                p_txtError = t_ex.Message;



                return 1;

            }

            catch (Exception ex)

            {

                // Other exceptions carry only the message, without the type name used in the other
                // methods.
                throw new COMException(ex.Message);

            }

        }



        public int Generic(Object pDataIN, out Object pDataOUT)

        {

            Object[] l_datos_in;



            // DBNull becomes {""}. Anything else must be an Object[], and because this cast is
            // outside the try, a mismatch throws InvalidCastException straight to the caller.
            if (pDataIN is DBNull)

            {

                l_datos_in = new Object[1];

                l_datos_in[0] = "";

            }

            else

            {

                l_datos_in = (Object[])pDataIN;

            }



            try

            {

                Object[] l_datos_out;

                Int32 ReturnValue;

                ReturnValue = com.Generic(l_datos_in, out l_datos_out);



                pDataOUT = l_datos_out;



                return ReturnValue;

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException ex)

            {

                // Generic has no retry: communication and timeout failures are both reported as
                // the type name plus the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);

            }

            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + Message);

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

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException e)

            {

                // From this method on, messages put two spaces between the type name and the text.
                // Among the methods from here on, only EjecutarSQL retries.
                throw new COMException(e.GetType().FullName + "  " + Message);

            }



            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + "  " + Message);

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

                // A communication or timeout failure is reported without a retry, even though the
                // update may or may not have reached the server.
                com.ActualizarSalidas(pStCodProg);

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException e)

            {

                throw new COMException(e.GetType().FullName + "  " + Message);

            }

            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + "  " + Message);

            }

            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }



        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)

        {

            try

            {

                // The cast is inside the try, so a non-array input is reported as a COMException
                // naming InvalidCastException.
                Object[] l_Programa = (Object[])pArrPrograma;

                Object[] l_pDataOUT;



                com.BuscarPathProgramaArreglo(l_Programa, pStParams, pStTipUsua, pStCodUsua, out l_pDataOUT);

                // The output array is handed back only when the call succeeds; every failure path
                // throws instead.
                pDataOUT = l_pDataOUT;

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException e)

            {

                throw new COMException(e.GetType().FullName + "  " + Message);

            }

            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + "  " + Message);

            }

            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }



        public int GenerarRMT(Object pDataIN)

        {

            try

            {

                // As in BuscarPathProgramaArreglo, a non-array input becomes a COMException
                // because the cast is inside the try.
                Object[] l_pDataIN = (Object[])pDataIN;



                return com.GenerarRMT(l_pDataIN);

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException e)

            {

                throw new COMException(e.GetType().FullName + "  " + Message);

            }

            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + "  " + Message);

            }

            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }



        }



        public void AsignaEmpresa(Object pDataIN)

        {

            try

            {

                // A non-array input fails here and is reported through the general handler with
                // the two-space separator.
                Object[] l_pDataIN = (Object[])pDataIN;



                com.AsignaEmpresa(l_pDataIN);

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException e)

            {

                throw new COMException(e.GetType().FullName + "  " + Message);

            }

            catch (System.TimeoutException t_ex)

            {

                throw new COMException(t_ex.GetType().FullName + "  " + Message);

            }

            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }



        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)

        {

            try

            {

                Object[] l_pDataIN = (Object[])pDataIN;



                Object[] l_pDataOUT;

                Int32 ReturnValue = com.EjecutarSQL(l_pDataIN, out l_pDataOUT, out pStError);



                pDataOUT = l_pDataOUT;



                return ReturnValue;

            }

            catch (System.ServiceModel.FaultException error)

            {

                throw new COMException(error.Message);

            }

            catch (System.ServiceModel.CommunicationException e)

            {

                // EjecutarSQL retries once after rebuilding the session. The input is cast again
                // because the try block's locals are out of scope here, and pStError is filled by
                // the repeated call.
                InicializaServer();



                Object[] l_pDataIN = (Object[])pDataIN;



                Object[] l_pDataOUT;

                Int32 ReturnValue = com.EjecutarSQL(l_pDataIN, out l_pDataOUT, out pStError);



                pDataOUT = l_pDataOUT;

                return ReturnValue;

            }

            catch (System.TimeoutException t_ex)

            {

                // Timeouts are retried here too, unlike in the other methods that take an Object[]
                // input.
                InicializaServer();



                Object[] l_pDataIN = (Object[])pDataIN;



                Object[] l_pDataOUT;

                Int32 ReturnValue = com.EjecutarSQL(l_pDataIN, out l_pDataOUT, out pStError);



                pDataOUT = l_pDataOUT;

                return ReturnValue;

            }

            catch (Exception ex)

            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }



        //Este método lo utilizamos para que el cliente nos pueda proporcionar los parámetros

        //del Server_WCF.

        public void Set_Appserver(string pStServidor, string pStPuerto)

        {

            // Saved so that InicializaServer can later rebuild the channel with the same endpoint.
            g_servidor = pStServidor;

            g_puerto = pStPuerto;



            // Each call replaces com with a new channel obtained from the discovery wrapper for
            // this server and port.
            com = new KactusDiscovery.ServiceWrapper<KBiRexlaBD.ServiceReference.IKBiRexlaWCF>(pStServidor, pStPuerto).Channel;

        }



        private void OnChannelFaulted(object sender, EventArgs e)

        {

        }



        #region IDisposable Members



        public void Dispose()

        {

            if (com != null)

            {

                // A faulted WCF channel must be aborted, because Close on a faulted channel
                // throws; a healthy channel is closed normally.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)

                    ((System.ServiceModel.IClientChannel)com).Abort();

                else

                    ((System.ServiceModel.IClientChannel)com).Close();

            }

        }



        #endregion





        /// <summary>
        /// Endpoint values saved by Set_Appserver for InicializaServer.
        /// </summary>
        private string g_servidor;



        private string g_puerto;



        /// <summary>
        /// Last login input saved by ProgramLogin and replayed by InicializaServer.
        /// </summary>
        private Object g_data_in;



        /// <summary>
        /// These receive the outputs of the replayed login in InicializaServer. g_Txterror supplies
        /// the COMException text when that login returns 1.
        /// </summary>
        private Object g_data_out;



        private string g_Txterror;





    }

}
