/*
 * Exposes a COM class that forwards every IProgramAccess and Midas.IAppServer call to a WCF
 * channel typed as IKNmPgnmgWCF, turning loose COM values such as DBNull or boxed arrays into the
 * object[] shapes the contract expects. Set_Appserver must run first to create the channel, and
 * ProgramLogin should follow so its input is kept for reconnects. When a call fails with a
 * communication or timeout error, several methods call InicializaServer, which rebuilds the
 * channel and replays the saved login, and then retry once. The other methods turn such failures
 * into a COMException carrying a session-expiry message, and most other errors also reach COM as
 * COMException.
 */
using System;
using System.Runtime.InteropServices;
using KNmPgnmgBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmPgnmgBD
{
    /// <summary>
    /// Registered for COM with a dual class interface and the ProgId KNmPgnmgBD.KNmPgnmg; each
    /// instance holds one session-mode WCF channel in com.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("FF726991-8B8A-4173-BAE4-410EEAFECCC2"),
    ProgId("KNmPgnmgBD.KNmPgnmg")]
    public class KNmPgnmg : IProgramAccess, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// com stays null until Set_Appserver runs, so a call made earlier throws
        /// NullReferenceException inside the try blocks and reaches COM as a COMException whose
        /// text starts with System.NullReferenceException. g_data_in keeps the last ProgramLogin
        /// input, and g_data_out and g_Txterror receive the results of the login replayed by
        /// InicializaServer.
        /// </summary>
        private IKNmPgnmgWCF com; private object g_data_in; private object g_data_out; private string g_Txterror;
        /// <summary>
        /// Together with g_puerto, stores the arguments of the last Set_Appserver call so
        /// InicializaServer can rebuild the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Sent in place of the exception's own text when a communication or timeout error is not
        /// retried, so COM callers see a message saying the inactivity time was exceeded and they
        /// must log in again, prefixed by the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmPgnmg()
        {

        }
        /// <summary>
        /// Returns the service result, or DBNull.Value when that result is null, so COM receives a
        /// Null variant instead of an empty reference.
        /// </summary>
        public object   AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The FaultException clause has to stay ahead of the CommunicationException clause
            // because FaultException derives from it; faults raised by the service become a
            // COMException, while transport failures lead to a reconnect.
            try
            {

                object bd = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (bd == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return bd;
                }
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
              // Reconnects, replays the login, then retries once; this retry sits outside any try,
              // so an exception it raises propagates unchanged, and if the replayed login returns
              // 1 InicializaServer throws a COMException with the login error.
              InicializaServer();
              object bd = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              if (bd == null)
              {
                  return DBNull.Value;
              }
              else
              {
                  return bd;
              }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object bd = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (bd == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return bd;
                }
            }
            catch (Exception e)
            {
                // The text is the exception type name followed directly by its message with no
                // separator, for example System.InvalidCastException and its message run together.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object   AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string, and Params is always sent as
            // object[].
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes "" and is then wrapped below, giving {""}; an existing object[] is
            // passed as is, and any other value, for example the integer 5, is wrapped as {5}.
            if (Params is DBNull)
                Params = "";
            object[] sParams;
            if (Params is object[] && !(Params is DBNull))
                sParams = (object[])Params;
            else
            {
                sParams = new object[1];
                sParams[0] = Params;
            }
            try
            {
                object bd = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                // The caller's Params is reset to an empty string after the call; values the
                // service writes back into sParams are not copied to it.
                Params = "";
                return bd;
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object bd = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return bd;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object bd = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return bd;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object   AS_DataRequest(string ProviderName, object Data)
        {
            object[] sParams;
            // Only DBNull is replaced, by {""}; any other Data is cast here, outside the try, so a
            // non-array value leaves as InvalidCastException, and null passes through as a null
            // array.
            if (!(Data is DBNull))
                sParams = (object[])Data;
            else
            {
                sParams = new object[1];
                sParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, sParams);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication errors reconnect and retry once, but timeouts are not retried and
                // report the inactivity Message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, sParams);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Follows the AS_DataRequest pattern: retry after a reconnect on communication errors,
        /// inactivity message on timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetProviderNames; OwnerData is passed by reference, so the
        /// caller sees what the service writes into it.
        /// </summary>
        public object   AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetProviderNames, with Row forwarded unchanged.
        /// </summary>
        public object   AS_RowRequest(string ProviderName, object Row,  int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, a communication error here is not retried but reported
        /// with its own message, and a timeout with the inactivity Message.
        /// </summary>
        public void     AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e) { throw new COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        /// <summary>
        /// Returns the service's login code and output array; on a communication or timeout error
        /// it does not throw, but returns 0 with p_data_out set to a boxed 0 and p_txtError set to
        /// the exception message.
        /// </summary>
        public Int32    ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call so InicializaServer can replay this login
                // after a reconnect; it stays saved even if this login then fails.
                g_data_in = p_data_in;
                object[] aplicacion = (object[])p_data_in;
                object[] salida;
                int resultado = com.ProgramLogin(aplicacion, out salida, out p_txtError);
                p_data_out = salida;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception exe)
            {
                throw new COMException(exe.Message);
            }
        }
        public Int32    Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            // DBNull is sent as {""}; any other value is cast outside the try, so a non-array
            // value leaves as InvalidCastException instead of COMException.
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
                dataIn = (object[])pDataIN;
            try
            {
                object[] salida;
                int resultado = com.Generic(dataIn, out salida);
                pDataOUT = salida;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // Generic never reconnects: communication errors and timeouts both surface as the
                // type name plus the inactivity Message.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // From this method on, messages place two spaces between the exception type name
                // and the text.
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }
        }
        public void     ActualizarSalidas(string pStCodProg)
        {

            try
            {

                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }
        }
        public void     BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument reaches COM as a
                // COMException naming System.InvalidCastException; GenerarRMT and AsignaEmpresa
                // cast the same way.
                object[] dataIn = (object[])pArrPrograma;
                object[] salida;
                com.BuscarPathProgramaArreglo(dataIn, pStParams, pStTipUsua, pStCodUsua, out salida);
                pDataOUT = salida;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }
        }
        public int      GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                return com.GenerarRMT(dataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }
        }
        public void     AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                com.AsignaEmpresa(dataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }
        }
        public int      EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])pDataIN;
                object[] dataOut;
                int resultado = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return resultado;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-retry as AS_ApplyUpdates; pDataIN is cast again because the
                // dataIn declared in the try block is out of scope here.
                InicializaServer();
                object[] dataIn = (object[])pDataIN;
                object[] dataOut; int resultado = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] dataIn = (object[])pDataIN;
                object[] dataOut;
                int resultado = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return resultado;
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }
        }
        /// <summary>
        /// Needs Set_Appserver to have stored a server and port, and ProgramLogin to have stored
        /// its input; it builds a new channel from the former and replays the latter, overwriting
        /// g_data_out and g_Txterror with the replay's results.
        /// </summary>
        private void InicializaServer()
        {
            
            Set_Appserver(g_servidor, g_puerto);
            // A result of 1 ends the caller's retry with the login error text; a communication or
            // timeout error during the replay makes ProgramLogin return 0, so the retry still goes
            // ahead on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);


        }
        /// <summary>
        /// Both values are kept for InicializaServer, and the channel obtained from ServiceWrapper
        /// replaces any earlier one held in com.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB) {

            g_servidor = valueA;
            g_puerto = valueB;         
            com = new ServiceWrapper<IKNmPgnmgWCF>(valueA, valueB).Channel;

        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Closing a faulted WCF channel throws, which is why its state is checked before choosing
        /// between Abort and Close; when Set_Appserver never ran, com is null and nothing is done.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                //Revisamos si el canal quedo en estado de falla.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    //Abortamos el canal en caso de haberse generado errores en el
                    //transcurso de la ejecucion
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    //Cerramos el canal de comunicacion.
                    ((IClientChannel)com).Close();
                }
            }
        }
    }


}
