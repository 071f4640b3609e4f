/*
 * Exposes a session-based WCF service to COM clients through one class that forwards each call to
 * a channel and turns failures into COMException. Set_Appserver must run first to build the
 * channel, and ProgramLogin normally follows to open the session on it. Both calls keep their
 * inputs in fields so that InicializaServer can rebuild the channel and repeat the login when a
 * call loses its connection. Several methods then retry their call once on the new channel.
 * Dispose releases the current channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

using KNmCaccfBD.ServiceReference;

using KactusDiscovery;

namespace KNmCaccfBD
{
    /// <summary>
    /// COM contract for the non-provider operations; the explicit Guid keeps the interface identity
    /// stable for COM clients that bind to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("2DF60CC6-78EA-4FF1-9FB8-A824A38BA3A7")]
    public interface IAppServerFacade
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// AutoDual exposes the public methods for both early and late binding, and the ProgId lets
    /// scripting clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("FC86BF72-0B5F-48A8-969B-B4AFE3129C78")]
    [ProgId("KNmCaccfBD.KNmCaccf")]
    public class KNmCaccf : IAppServerFacade, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current service channel; stays null until Set_Appserver runs, so any forwarding call
        /// made before that fails on a null reference and reaches the caller as a COMException.
        /// </summary>
        private IKNmCaccfWCF com = null;
        /// <summary>
        /// Session-expiry text that replaces the exception's own message when a call times out or,
        /// in some methods, loses its connection without a retry.
        /// </summary>
        string Message ="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last login input from ProgramLogin, replayed by InicializaServer; it is stored before
        /// the cast, so even an input that fails to cast is kept.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused by InicializaServer to build a
        /// replacement channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved values, so it needs an earlier
        /// Set_Appserver and ProgramLogin. A login result of 1 throws with the server's error text.
        /// If the login itself hits a CommunicationException or TimeoutException, ProgramLogin
        /// returns 0, so no exception is raised here and the caller's retry goes ahead on the new
        /// channel.
        /// </summary>
        private void InicializaServer()
        {
               Set_Appserver(g_valueA, g_valueB);
               if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
               {
                   throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
               }
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must come first;
        /// otherwise service faults would trigger a reconnect instead of being reported.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object lret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a
                // VT_NULL variant rather than VT_EMPTY.
                if (lret == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lret;
                }
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the call once; an exception from the retry is not caught
                // here and reaches the COM caller unwrapped.
                InicializaServer();
                object lret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lret == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lret;
                }
            }
            catch (System.TimeoutException)
            {
                // Same single retry as for CommunicationException, with the same null-to-DBNull
                // mapping of the result.
                InicializaServer();
                object lret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lret == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lret;
                }
            }
            catch (Exception e)
            {
                // The exception type name is prefixed without a separator, so the text reads as
                // the full type name followed directly by the message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before forwarding, because the service contract takes Params as
        /// object[] and does not accept DBNull.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string, which the next step wraps; for example, DBNull
            // produces lparm = [""], and a scalar 5 produces lparm = [5].
            if (Params == System.DBNull.Value)
            {
                Params = "";
            }
            object[] lparm;
            // An array is passed through as is; any other value becomes a one-element array.
            if (Params is object[] && Params != System.DBNull.Value)
            {
                lparm = (object[]) Params;
            }
            else
            {
                lparm = new object[1];
                lparm[0] = Params;
            }
            try
            {

               object lret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lparm, ref OwnerData);
               // Params is reset to an empty string after the call, so the caller never receives
               // the array the service may have changed through ref lparm.
               Params = "";
               return lret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once with the already normalized lparm; an exception from
                // the retry propagates unwrapped.
                InicializaServer();
                object lret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lparm, ref OwnerData);
                Params = "";
                return lret;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object lret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lparm, ref OwnerData);
                Params = "";
                return lret;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The cast is outside the try, so a non-array Data raises InvalidCastException directly
        /// instead of a COMException. DBNull becomes [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lparm; 
            if (Data != System.DBNull.Value)
            {
                lparm = (object[])Data;
            }
            else
            {
                lparm = new object[1];
                lparm[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, lparm);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Retries once after reconnecting; a timeout, unlike a lost connection, is not
                // retried and is reported with the session-expiry text.
                return com.AS_DataRequest(ProviderName, lparm);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retries once on a lost connection; a timeout is reported with the session-expiry text.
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
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref, so the service's value returns to the caller on success and
        /// on a successful retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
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
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern: one retry after reconnecting on a lost connection, and the
        /// session-expiry text on a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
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
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No retry is attempted here, even on a lost connection; the communication error's own
        /// message is passed to the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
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
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The endpoint values are kept so that InicializaServer can rebuild the channel later.
        /// Each call replaces com with a new channel and aborts the one it replaces, which after a
        /// dropped session may be broken and would throw on Close.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKNmCaccfWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Returns the service's login code and error text. A CommunicationException or
        /// TimeoutException does not throw; instead the result is 0, p_data_out is the boxed
        /// integer 0, and p_txtError holds the exception message. The caller must therefore look at
        /// p_txtError, not only the return code.
        /// </summary>
        public int  ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch turns
                // into a COMException carrying only the message.
                object [] lparms = (object[]) p_data_in ;
                object[] lout;
                int lret = com.ProgramLogin(lparms, out lout, out p_txtError);
                p_data_out = lout;
                return lret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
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
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Matches the EventHandler signature; the body is empty, so invoking it has no effect.
        /// </summary>
        private void OnChannelFaulted(Object sender, EventArgs e)
        {

        }

        /// <summary>
        /// DBNull input is sent as [""]; any other non-array input throws InvalidCastException
        /// before the try and reaches the caller unwrapped.
        /// </summary>
        public int  Generic(object pDataIN, out object pDataOUT)
        {
            object[] lparms;
            if (pDataIN is System.DBNull)
            {
                lparms = new object[1];
                lparms[0] = "";
            }
            else
            {
                lparms = (object[])pDataIN;
            }
            try
            {
                object[] lout;
                int lret = com.Generic(lparms, out lout);
                pDataOUT = lout;
                return lret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect here: both lost connections and timeouts are reported as an expired
                // session.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The DateTime comes from the service unchanged; every failure is wrapped, with two spaces
        /// between the type name and the text.
        /// </summary>
        public DateTime  BuscarFechaServidor()
        {
            try
            {
                return  com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwarding only; there is no retry, and both communication and timeout errors produce
        /// the session-expiry text.
        /// </summary>
        public void  ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]; otherwise the InvalidCastException is caught by the
        /// last handler and reported with its type name.
        /// </summary>
        public void  BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] lparms = (object[])pArrPrograma;
                object[] lout;
                com.BuscarPathProgramaArreglo(lparms, pStParams, pStTipUsua, pStCodUsua, out lout);
                pDataOUT = lout;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Casts inside the try, so a bad input is reported as a COMException that starts with
        /// System.InvalidCastException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lparms = (object[])pDataIN;
                return com.GenerarRMT(lparms);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same error mapping as GenerarRMT, with no return value and no retry.
        /// </summary>
        public void  AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lparms = (object[])pDataIN;
                com.AsignaEmpresa(lparms);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Uses the same reconnect-and-retry-once handling as AS_ApplyUpdates.
        /// </summary>
        public int  EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            int lret = 0;
            try
            {
                object[] lparms = (object[])pDataIN;
                object[] lout;
                lret = com.EjecutarSQL(lparms, out lout, out pStError);
                pDataOUT = lout;
                return lret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // lparms is scoped to the try block, so the input is cast again here; an exception
                // from the retry propagates unwrapped.
                object[] lparms = (object[])pDataIN;
                object[] lout;
                lret = com.EjecutarSQL(lparms, out lout, out pStError);
                pDataOUT = lout;
                return lret;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] lparms = (object[])pDataIN;
                object[] lout;
                lret = com.EjecutarSQL(lparms, out lout, out pStError);
                pDataOUT = lout;
                return lret;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; a healthy
        /// one is closed gracefully. The com field is not cleared afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
