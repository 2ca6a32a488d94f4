/*
 * Exposes a COM-visible object that forwards each Midas.IAppServer call and each IKNmIcalt call to
 * a WCF service channel, and turns service failures into COMException for the COM caller. The
 * caller must first call Set_Appserver, which stores its two values and builds the channel, and
 * then ProgramLogin, whose input is kept so the session can be rebuilt later. On a lost
 * connection, some methods call InicializaServer to rebuild the channel and replay the stored
 * login, then repeat the service call once; a few do the same on a timeout. The rest report the
 * inactivity message instead. Dispose closes the channel, or aborts it if it is faulted.
 */
using KactusDiscovery;
using KNmIcaltBD.ServiceReference;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;


namespace KNmIcaltBD
{
    [ComVisible(true), Guid("F432D8FE-6B8E-4CE5-8A95-3CD3EF655D21"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmIcaltBD.KNmIcalt")]
    public class KNmIcalt : IKNmIcalt, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Text appended to the exception type name when a lost connection or timeout is not
        /// retried. In the AS_ methods and Generic it follows the type name directly, as in
        /// "System.TimeoutException" plus this text; the later methods put two spaces between them.
        /// </summary>
        private readonly string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service proxy, null until Set_Appserver runs. Any call made before then throws
        /// NullReferenceException inside its try, and the general handler passes that to the caller
        /// as a COMException.
        /// </summary>
        private IKNmIcaltWCF com;

        /// <summary>
        /// Login input saved by ProgramLogin, replayed by InicializaServer; g_data_out and
        /// g_Txterror receive the replayed login's outputs, and g_valueA and g_valueB hold the
        /// Set_Appserver values used to rebuild the channel.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Forwards the update; a null answer becomes DBNull.Value, which COM interop hands back as
        /// a null variant rather than an empty one. A lost connection or a timeout is retried once
        /// after reconnecting, and an error in that second attempt is not caught here.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta,
        int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            #region Metodo

            // Catch order matters: FaultException derives from CommunicationException, so it is
            // caught first and service-side faults are reported, not retried. TimeoutException is
            // not a CommunicationException and needs its own handler.
            try
            {
                object answer = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return answer == null? DBNull.Value : answer;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }


            catch (CommunicationException ex)
            {

                // InicializaServer throws a COMException when the replayed login fails, so this
                // retry runs only on a fresh, logged-in channel.
                InicializaServer();

                object answer = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return answer == null? DBNull.Value : answer;

            }
            catch (TimeoutException ex)
            {

                InicializaServer();

                object answer = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return answer == null? DBNull.Value : answer;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }

            #endregion
        }

        /// <summary>
        /// Normalizes the COM arguments into the shapes the service contract needs, then fetches
        /// records. A lost connection or a timeout is retried once after reconnecting.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count,
        out int RecsOut, int Options, string CommandText,
        ref object Params, ref object OwnerData)
        {
            #region Parametros

            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // DBNull is turned into "", and then any value that is not an array is wrapped. The
            // service therefore always gets an object[]: DBNull gives [""], 5 gives [5], and an
            // object[] passes unchanged.
            if (Params is DBNull)
                Params = "";

            object[] parametros;
            if (Params is object[])
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            #endregion

            #region Metodo

            try
            {
                object ans = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // After each successful call the caller's Params is set to an empty string.
                // Whatever the service wrote back into parametros stays local.
                Params = "";
                return ans;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }


            catch (CommunicationException ex)
            {
                InicializaServer();
                object ans = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return ans;
            }
            catch (TimeoutException ex)
            {

                InicializaServer();
                object ans = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return ans;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            #endregion
        }

        /// <summary>
        /// Sends a data request. Only a lost connection is retried; a timeout is reported with the
        /// inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so that the CommunicationException handler can resend the
            // same array.
            object[] parametros = null;

            #region Metodo

            try
            {
                #region Parametros

                // Data that is neither DBNull nor object[] makes the cast throw
                // InvalidCastException, which the general handler reports with its type name.
                if (!(Data is DBNull))
                    parametros = (object[])Data;
                else
                {
                    parametros = new object[1];
                    parametros[0] = "";
                }

                #endregion

                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }


            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            #endregion
        }

        /// <summary>
        /// Returns the service's provider names. A lost connection is retried once after
        /// reconnecting; a timeout is reported with the inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            #region Metodo

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }


            catch (CommunicationException ex)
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

            #endregion
        }

        /// <summary>
        /// Forwards the parameter request with OwnerData by reference. A lost connection is retried
        /// once; a timeout is not.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            #region Metodo

            try
            {

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

            #endregion
        }

        /// <summary>
        /// Forwards a row request. Its retry rules match AS_GetParams: reconnect and retry on a
        /// lost connection, inactivity message on a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row,
        int RequestType, ref object OwnerData)
        {
            #region Metodo

            try
            {

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

            #endregion
        }

        /// <summary>
        /// Never retried: a lost connection is reported with the exception's own message, and a
        /// timeout with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText,
        ref object Params, ref object OwnerData)
        {
            #region Metodo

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
            #endregion
        }



        #region "Constructor"

        /// <summary>
        /// Creates no channel; Set_Appserver and then ProgramLogin must be called before any other
        /// member.
        /// </summary>
        public KNmIcalt()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the saved address values and logs in again with the saved
        /// payload. A login result of 1, or a lost connection or timeout during the login (its
        /// output set to 0), counts as failure and is thrown with the error text; otherwise the
        /// retry goes ahead.
        /// </summary>
        private void InicializaServer()
        {
            // Because ProgramLogin catches connection errors itself and returns 0, this method
            // never recurses through a second InicializaServer call.
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);

        }
        #endregion
        #region IKNmIcalt Members

        /// <summary>
        /// Stores both values before building the channel, so InicializaServer can rebuild the same
        /// channel later. The contract requires sessions, so each new channel is a new session and
        /// needs its own login.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel is aborted before it is replaced, since it may be faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmIcaltWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public int ProgramLogin(object p_data_in,
        out object p_data_out,
        out string p_txtError)
        {

            try
            {
                // Saved before the call, so a later reconnect replays this input even if this
                // login fails.
                g_data_in = p_data_in;

                object[] dataOUT;
                // p_data_in must be an object[]; any other value makes the cast throw, and the
                // general handler reports that as a COMException.
                int answer = com.ProgramLogin((object[])p_data_in, out dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return answer;

            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                // A lost connection or a timeout is not thrown here. The method returns 0, with a
                // boxed int 0 as output and the exception text as the error, which
                // InicializaServer tells apart from a real login reply (an object[]).
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {

                throw new COMException(ex.Message);

            }

        }
        #endregion

        #region IKNmIcalt Members

        /// <summary>
        /// Runs the service's generic operation. It never reconnects: a lost connection and a
        /// timeout both produce the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            #region Garantiza parámetros

            object[] parametros;
            // DBNull becomes [""]; any other value that is not an object[] makes the cast throw
            // before the try, so it reaches the caller as InvalidCastException rather than
            // COMException.
            if (pDataIN is DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
                parametros = (object[])pDataIN;


            #endregion

            try
            {
                object[] dataOUT;
                int answer = com.Generic(parametros, out dataOUT);
                pDataOUT = dataOUT;
                return answer;
            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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

        #endregion

        #region IKNmIcalt Members

        /// <summary>
        /// Returns the server's current date. Failures are not retried; the type name and message
        /// are joined by two spaces.
        /// </summary>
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

        #endregion

        #region IKNmIcalt Members

        /// <summary>
        /// Forwards the program code; no reconnect, and every failure becomes a COMException.
        /// </summary>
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

        #endregion

        #region IKNmIcalt Members

        /// <summary>
        /// pArrPrograma must be an object[]; the service's output array is handed back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma,
        string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {

                object[] dataOUT;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;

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


        #endregion

        #region IKNmIcalt Members

        /// <summary>
        /// pDataIN must be an object[]; the service's integer reply is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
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

        #endregion

        #region IKNmIcalt Members

        /// <summary>
        /// pDataIN must be an object[]. No reconnect is tried on any failure.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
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

        #endregion

        #region IKNmIcalt Members

        /// <summary>
        /// Executes through the service and returns its code, output array and error text. Like
        /// AS_ApplyUpdates, it retries once after reconnecting on a lost connection or a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOUT;

                int answer = com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return answer;


            }
            catch (FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] dataOUT;
                // The same pDataIN is cast again, so the retry sends exactly the first attempt's
                // input.
                int answer = com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return answer;

            }
            catch (TimeoutException ex)
            {

                InicializaServer();
                object[] dataOUT;
                int answer = com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return answer;

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        #endregion

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead. com keeps
        /// its reference afterward, and a later Set_Appserver aborts it again before replacing it.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {

                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();

            }

        }
    }
}
