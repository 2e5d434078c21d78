/*
 * Exposes a set of remote service operations to COM clients, including the Midas IAppServer calls
 * and a group of program-specific calls, by forwarding each one to a WCF channel. Set_Appserver
 * must run first, because it creates the channel that every method calls through. ProgramLogin
 * keeps its input so that InicializaServer can rebuild the channel and log in again with the same
 * values. Each method turns COM variants such as DBNull or untyped objects into the object[]
 * arrays the channel expects, and turns WCF errors into COMException. Some methods reconnect and
 * repeat the call once after a channel or timeout error. Dispose closes or aborts the channel.
 */
using KactusDiscovery;
using KNmLannonorBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmLannonorBD
{
    /// <summary>
    /// COM interface with the program-specific operations and the channel setup call; the fixed
    /// Guid is the identity COM clients bind to.
    /// </summary>
    [Guid("BCF7FA64-AEC6-4618-BDC1-716C3D612CC4")]
    [ComVisible(true)]
    public interface IKNmLannonor
    {
        /// <summary>
        /// Must be called before any other member, since it is what creates the channel.
        /// </summary>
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
    /// AutoDual exposes the class members to late-bound COM callers as well, and ProgId lets COM
    /// clients create it by name.
    /// </summary>
    [Guid("8A72EECC-53D5-4CE4-BFE4-6BFF6C5E42C0")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmLannonorBD.KNmLannonor")]
    public class KNmLannonor : IKNmLannonor, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service; it is null until Set_Appserver runs, so a call made earlier
        /// fails with a NullReferenceException, which the general catch reports as a COMException.
        /// </summary>
        private IKNmLannonorWCF com;
        /// <summary>
        /// Text reporting that the inactivity time was exceeded; methods that do not reconnect
        /// append it after the exception type name when the channel or a timeout fails.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// g_data_in keeps the input of the last ProgramLogin so InicializaServer can replay it;
        /// g_data_out receives the replay's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_valueA and g_valueB keep the last Set_Appserver arguments for reconnecting, and
        /// g_Txterror receives the replayed login's error text.
        /// </summary>
        private string g_Txterror, g_valueA, g_valueB;

        /// <summary>
        /// COM creates the object through this parameterless constructor, so no channel exists yet.
        /// </summary>
        public KNmLannonor()
        {
        }

        /// <summary>
        /// Reconnects and repeats the call once after either a channel error or a timeout; a null
        /// result becomes DBNull.Value so the COM caller receives a Null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ret ?? DBNull.Value;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // otherwise a server-side fault would trigger a reconnect and a repeated update.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // After reconnecting, ErrorCount and OwnerData take the values from this second
                // call; an exception from it is not caught here.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ret ?? DBNull.Value;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ret ?? DBNull.Value;
            }
            catch (Exception e)
            {
                // The exception type name comes before the message so the COM caller can tell what
                // kind of error occurred.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Substitutes an empty string for a null command text before the call.
            if (CommandText == null) CommandText = "";
            // A DBNull is first turned into "" so the next step wraps it; for example DBNull
            // becomes {""}, an object[] {1,2} is passed as it is, and a single value 5 becomes
            // {5}.
            if (Params is DBNull) Params = "";

            object[] _params;
            if (Params is object[] && !(Params is DBNull))
                _params = (object[])Params;
            else
                _params = new object[] { Params };

            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                // Params is reset to "" after the call, so the parameter values the service
                // returns in _params are not handed back to the COM caller.
                Params = "";
                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only this catch and the timeout catch reconnect; they then repeat the call with
                // the same wrapped parameters.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A non-DBNull Data is cast to object[] before the try, so a value that is not an array
        /// leaves as an InvalidCastException rather than a COMException; a DBNull becomes {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _data;
            if (!(Data is DBNull))
                _data = (object[])Data;
            else
                _data = new object[] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, _data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A channel error reconnects and repeats once, while a timeout below is reported
                // with the inactivity message and no retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _data);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects once on a channel error; a timeout is reported as a COMException with the
        /// inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_GetProviderNames, with OwnerData passed by reference and updated by
        /// the service.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_GetProviderNames: one reconnect after a channel error and no retry
        /// after a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer calls, no error leads to a reconnect; a channel error is
        /// reported with its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the stored Set_Appserver values and replays the stored login;
        /// a login result of 1 is treated as failure and raised with the service's error text.
        /// ProgramLogin turns channel errors and timeouts into a result of 0, so those do not raise
        /// here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // Replaces the current channel with a new one built from the two values; later calls
            // use the new channel.
            com = new ServiceWrapper<IKNmLannonorWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Stores the login input before the call, so it is kept for InicializaServer even if the
        /// call fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] dataIN = (object[])p_data_in;
                object[] dataOUT;
                int retorno = com.ProgramLogin(dataIN, out dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return retorno;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                // Channel errors and timeouts are returned as result 0 with the error text and
                // p_data_out set to 0, not thrown, which lets InicializaServer go on after one.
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
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes {""}; any other value must be an object[], and the cast is made
        /// outside the try. No error leads to a reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;
            if (pDataIN is DBNull)
                dataIN = new object[] { "" };
            else
                dataIN = (object[])pDataIN;

            try
            {
                object[] dataOUT;
                int retorno = com.Generic(dataIN, out dataOUT);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Errors are reported as the exception type name, two spaces and the text; a channel error
        /// or timeout uses the inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the program code with no retry; errors are reported like BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so an input that is not an object[] is reported as a
        /// COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataIN = (object[])pArrPrograma;
                object[] dataOUT;
                com.BuscarPathProgramaArreglo(dataIN,pStParams,pStTipUsua,pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Casts the input inside the try and returns the service's integer result; no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dataIN = (object[])pDataIN;
                return com.GenerarRMT(dataIN);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same cast and error handling as GenerarRMT, with no result returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dataIN = (object[])pDataIN;
                com.AsignaEmpresa(dataIN);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this reconnects and repeats the call once after either a channel
        /// error or a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataIN, dataOUT;
            int retorno;

            try
            {
                dataIN = (object[])pDataIN;
                retorno = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return retorno;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException)
            {
                // The input is cast again here because dataIN belongs to the try block; the
                // repeated call's outputs replace both out parameters.
                InicializaServer();
                object[] _data;
                _data = (object[])pDataIN;
                int ret; object[] _dataOUT;
                ret = com.EjecutarSQL(_data, out _dataOUT, out pStError);
                pDataOUT = _dataOUT;
                return ret;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] _data;
                _data = (object[])pDataIN;
                int ret; object[] _dataOUT;
                ret = com.EjecutarSQL(_data, out _dataOUT, out pStError);
                pDataOUT = _dataOUT;
                return ret;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A channel in the Faulted state cannot be closed in an orderly way, so it is aborted;
        /// otherwise it is closed. The casts require the channel to implement IClientChannel, and
        /// nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if(com != null)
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
