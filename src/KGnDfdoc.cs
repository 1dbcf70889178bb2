/*
 * Exposes a COM-visible object that forwards each call from a COM client to a session-based WCF
 * service through the channel held in com, and turns failures into COMException. Set_Appserver
 * must run first to build the channel, and ProgramLogin next, because the input ProgramLogin
 * stores in g_data_in is what InicializaServer sends again when a session drops. Every forwarding
 * method follows one pattern: a try around the proxy call, with FaultException,
 * CommunicationException, TimeoutException and any other exception each mapped to a COMException.
 * Seven methods (AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams, AS_RowRequest and EjecutarSQL) rebuild the channel, log in again and repeat the
 * call once on a CommunicationException, while the rest report it as an error. Dispose closes the
 * channel, or aborts it when it is faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;

namespace KGnDfdocBD
{
    //interfaz
    [GuidAttribute("D1437271-6002-44A7-BE70-8D3C6ABB527F")]
    [ComVisible(true)]
    public interface IKGnDfdoc
    {
        /// <summary>
        /// Must be called before any other member: until it runs, com is null and every forwarding
        /// call fails with a NullReferenceException wrapped as a COMException.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// p_data_in must be an object[]; it is kept and sent again on every automatic re-login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError);
    }

    //Clase que implementa la interfaz
    [ProgId("KGnDfdocBD.KGnDfdoc")]
    [GuidAttribute("3BA7C859-8EC0-4F18-B784-CA631A0DCE8B")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KGnDfdoc : IKGnDfdoc, IAppServer, IDisposable
    {

        /// <summary>
        /// Proxy for the session-based service, and also an IClientChannel, which is how Abort,
        /// Close and State are reached; it is null until Set_Appserver runs.
        /// </summary>
        private ServiceReference.IKGnDfdocWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, sent again by InicializaServer so that a re-login
        /// uses the same data as the last explicit login.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the output data of the automatic re-login.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the automatic re-login; it becomes the COMException message when that
        /// login returns status 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept from the last Set_Appserver call, so InicializaServer can build a
        /// fresh channel to the same place.
        /// </summary>
        private string g_dnsDiscovery;
        private string g_dnsName;
        /// <summary>
        /// Appended after the exception type name when a timeout, and in most business methods a
        /// communication error, is reported. There is no separator in the AS_ methods and Generic,
        /// and two spaces in the other business methods.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KGnDfdoc()
        {
        }

        #region "METODOS IAppServer"
        /// <summary>
        /// Recovers a dropped session: Set_Appserver aborts the old channel and opens a new one to
        /// the saved endpoint, then ProgramLogin sends g_data_in again. Only status 1 counts as
        /// failure; any other value lets the caller repeat its request. Because this runs inside a
        /// catch block, the COMException it throws goes straight to the COM caller.
        /// </summary>
        private void InicializaServer()
        {
            //Inicializa el servidor y crea una nueva imagen de conexion 
            Set_Appserver(g_dnsDiscovery, g_dnsName);
            //inicializa sesion 
            int iStatus = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A login status of 1 is a failure, also when the login itself hits a communication
            // error or timeout.
            if (iStatus == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        //*************************************************************************************
        /// <summary>
        /// Metodo para crear el canal de comunicacion con el servidor
        /// </summary>
        /// <param name="valueA">DNS_Discovery</param>
        /// <param name="valueB">DNS_Name</param>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_dnsDiscovery = valueA;
            g_dnsName = valueB;
            // The new channel is created before the old one is aborted, so if creation throws, com
            // still holds the previous channel.
            ServiceWrapper<ServiceReference.IKGnDfdocWCF> lServicio = new ServiceWrapper<ServiceReference.IKGnDfdocWCF>(valueA, valueB);
            // The previous channel is aborted before it is replaced, so only one stays open.
            if (com != null) ((IClientChannel)com).Abort();
            com = lServicio.Channel;
        }
        //*************************************************************************************

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Forwards a batch of updates; on a dropped session it logs in again and retries once. Any
        /// failure in that retry escapes this method without being turned into a COMException. A
        /// timeout is not retried, because the server may already have applied the batch.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its handler must stay ahead
            // of the CommunicationException one; otherwise server faults would trigger a re-login
            // and a repeat.
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller gets a database null
                // rather than a null reference; the retry path does the same.
                if (data == null) return DBNull.Value;
                return data;
            }
            catch (FaultException ex)
            {
                // A service fault passes on the server's message alone, without the type-name
                // prefix the other handlers add.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si se cae la sesion inicia el server de nuevo
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
                if (data == null) return DBNull.Value;
                return data;
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                // Any other failure, such as a NullReferenceException while com is still unset,
                // becomes a COMException whose text is the type name joined directly to the
                // message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // Normalizes Params into the object[] the contract requires: DBNull becomes "" and
            // then the one-element array {""}, a scalar such as 5 becomes {5}, and an existing
            // array is passed as it is.
            if (Params is System.DBNull) Params = "";
            object[] sParams;
            if (Params is object[])
            {
                sParams = (object[])Params;
            }
            else
            {
                sParams = new object[1];
                sParams[0] = Params;
            }

            try
            {
                // sParams and OwnerData go by reference. OwnerData changes return to the caller,
                // but Params is reset to "" afterwards, so values the server writes into sParams
                // do not reach the caller.
                object RS = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return RS;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si se cae la sesion inicia el server de nuevo
                InicializaServer();
                object RS = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return RS;
            }
            catch (TimeoutException)
            {
                //Si se cae la sesion inicia el server de nuevo
                InicializaServer();
                // Unlike the other AS_ methods, a timeout here also triggers a re-login and one
                // repeat of the call with the same sParams.
                object RS = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref sParams, ref OwnerData);
                Params = "";
                return RS;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] sData;

            // Data must be DBNull or an object[]; the cast runs before the try, so a mismatch
            // raises InvalidCastException rather than a COMException.
            if (!(Data is System.DBNull))
            {
                sData = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}, the same shape AS_GetRecords
                // builds.
                sData = new object[1];
                sData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, sData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si se cae la sesion inicia el server de nuevo
                InicializaServer();
                return com.AS_DataRequest(ProviderName, sData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si se cae la sesion inicia el server de nuevo
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData goes by reference, so any value the service returns in it replaces the
                // caller's, both here and on the retry.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si se cae la sesion inicia el server de nuevo
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed as received; unlike AS_GetRecords and AS_DataRequest, nothing here
                // normalizes DBNull or scalar values.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si se cae la sesion inicia el server de nuevo
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData go by reference, so the server's values flow back to the
                // caller.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No re-login here: a dropped session surfaces as a COMException that carries only
                // the communication error message.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region "METODOS DE NEGOCIOS"
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before anything can fail, so the input of a rejected login is still what
                // InicializaServer will send next.
                g_data_in = p_data_in;

                // The cast is inside the try, so a non-array input reaches the general handler and
                // becomes a COMException with only the message.
                object[] parin = (object[])p_data_in;
                object[] parout;
                int lcont_out = com.ProgramLogin(parin, out parout, out p_txtError);
                // The service's object[] is handed back boxed in the object out parameter.
                p_data_out = parout;
                return lcont_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures during login do not throw. They return 1, with the error
                // text and 0 placed in the output values.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out Object pDataOUT)
        {
            object[] lDataIN;

            // DBNull is sent as {""}. Any other value must be an object[], and the cast runs
            // before the try, so a mismatch raises InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                lDataIN = new object[1];
                lDataIN[0] = "";
            }
            else
            {
                lDataIN = (object[])pDataIN;
            }

            try
            {
                object[] parout;
                int lcont_out = com.Generic(lDataIN, out parout);
                pDataOUT = parout;
                return lcont_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A dropped session is not recovered here; it is reported with the inactivity
                // text, the same as a timeout.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the DateTime the service sends, without conversion.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the business methods put two spaces between the type name and the
                // text, e.g. "System.TimeoutException" followed by two spaces and
                // MensajeInactividad.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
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
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; a cast failure is caught by the general
                // handler below and wrapped as a COMException.
                object[] parin = (object[])pArrPrograma;
                object[] parout;
                com.BuscarPathProgramaArreglo(parin, pStParams, pStTipUsua, pStCodUsua, out parout);
                // pDataOUT is assigned only when the call returns; every failure path throws
                // instead of assigning it.
                pDataOUT = parout;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parin = (object[])pDataIN;
                // Returns the service's integer result as it is; no status value is interpreted
                // here.
                return com.GenerarRMT(parin);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parin = (object[])pDataIN;
                com.AsignaEmpresa(parin);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// This is the only business method that logs in again and retries once after a drop. A
        /// timeout is not retried, because the server may already have run the statement. An
        /// exception during the retry propagates unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parin = (object[])pDataIN;
                object[] parout;

                int lcont_out = com.EjecutarSQL(parin, out parout, out pStError);

                pDataOUT = parout;

                return lcont_out;

            }
            catch (FaultException ex) {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Si se cae la sesion inicia el server de nuevo 
                InicializaServer();

                // The retry casts pDataIN again into fresh locals; pStError and pDataOUT take the
                // values of the repeated call.
                object[] lParin = (object[])pDataIN;
                object[] lParout;

                int lCont_out = com.EjecutarSQL(lParin, out lParout, out pStError);

                pDataOUT = lParout;
                return lCont_out;
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
        
        public void Dispose()
        {
            // There is nothing to release if Set_Appserver never ran.
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead,
                // while Close lets a healthy session end normally.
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
