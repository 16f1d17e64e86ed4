/*
 * Exposes a WCF service to COM callers: each public method casts the COM variants to the object[]
 * shapes the service contract needs, forwards the call on the channel in com, and turns every
 * exception into a COMException. Set_Appserver must run first, because it builds com and stores
 * the address and service that later reconnects reuse. ProgramLogin keeps its input in g_data_in,
 * so InicializaServer can rebuild the channel and log in again on the new session. Some methods
 * call InicializaServer and retry once after a communication error or timeout; others only report
 * the error. Dispose releases the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using DataGateway.ServiceReference;
using KactusDiscovery;

namespace DataGateway {
    /// <summary>
    /// The fixed Guid and ProgId let COM clients create this class by the same identity on every
    /// build; AutoDual gives them a class interface with both early-bound and late-bound access.
    /// </summary>
    [ComVisible(true)]
    [Guid("8936E443-7A44-42C8-9D2E-203A2DCE727F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmDpcolBD.KNmDpcol")]
    public class DataGatewayClient : IDataGatewayClient, Midas.IAppServer, IDisposable {
        /// <summary>
        /// The channel to the service, null until Set_Appserver runs and replaced by each
        /// reconnect; every public method fails with a null reference if it is called before then.
        /// </summary>
        private IDataGatewayService com;

        /// <summary>
        /// Replaces the exception text when a timeout or communication error is reported without a
        /// retry.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The input of the last ProgramLogin call, replayed by InicializaServer. It is stored even
        /// if that login then fails.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; callers never read it back.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, thrown as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Set by Set_Appserver so that InicializaServer can rebuild the same endpoint.
        /// </summary>
        private string g_address;
        private string g_service;

        #region Implementacion de Interface Midas.IAppServer
        
        
        /************************ */
        /* INICIA MIDAS.IAPPSERVER */
        /************************ */

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
            out int ErrorCount, ref object OwnerData) {
            // A null result becomes DBNull.Value so the COM caller gets a null variant instead of
            // an empty reference.
            try {
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData) ?? DBNull.Value;
            } catch (FaultException ex) {
                // A FaultException is an error reported by the service, so only its message is
                // passed on.
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                InicializaServer();
                // The retry runs inside the catch block, so a second failure is not caught by the
                // sibling handlers and reaches the caller as the raw exception.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData) ?? DBNull.Value;
            } catch (TimeoutException ex) {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData) ?? DBNull.Value;
            } catch (Exception ex) {
                // The type name is joined straight onto the message with no separator, for example
                // "System.InvalidOperationExceptionSome text".
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
            int Options, string CommandText, ref object Params, ref object OwnerData) {
            // Inputs are normalized before the call: a null CommandText becomes "" and a DBNull
            // Params becomes "". A value that is not an array is wrapped in a one-element array,
            // because the contract takes object[]; DBNull therefore ends up as { "" }.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] arrParams = Params is object[]
                ? (object[])Params
                : new object[] { Params };
            try {
                object rsReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params comes back as an empty string, not as the array the service
                // handed back through arrParams.
                Params = "";
                return rsReturn;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                InicializaServer();
                object rsReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return rsReturn;
            } catch (TimeoutException ex) {
                InicializaServer();
                object rsReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return rsReturn;
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data) {
            // Only DBNull is replaced, with { "" }; any other value must already be an object[].
            // Otherwise the cast throws before the try and reaches the caller without being
            // wrapped.
            object[] arrData = !(Data is DBNull) ? (object[])Data : new object[] { "" };
            try {
                return com.AS_DataRequest(ProviderName, arrData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            } catch (TimeoutException ex) {
                // Unlike a communication error, a timeout here is not retried; the caller gets the
                // type name followed by Message.
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest pattern: reconnect and retry once on a communication error,
        /// and report a timeout with Message.
        /// </summary>
        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                InicializaServer();
                return com.AS_GetProviderNames();
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType,
            ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Has no reconnect path: every failure, including a communication error, becomes a
        /// COMException at once.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, 
            ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /********************** */
        /*FIN MIDAS.IAPPSERVER */
        /********************** */

        #endregion

        #region Implementacion de Interface IAppServer propia

        public int ProgramLogin(object p_data_in, out object p_data_out, 
            out string p_txtError) {
            // The raw input is stored before the cast so that InicializaServer can replay exactly
            // what the caller sent.
            try {
                g_data_in = p_data_in;
                object[] t_data_in = (object[])p_data_in;
                object[] t_data_out;
                int valor = com.ProgramLogin(t_data_in, out t_data_out, out p_txtError);
                p_data_out = t_data_out;
                return valor;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                // A communication error or timeout is not thrown. Instead the method returns 0,
                // with 0 as the data and the exception text as the error. InicializaServer only
                // throws on 1, so a failed replay does not throw there, and the retry that follows
                // hits the dead channel itself.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            } catch (TimeoutException ex) {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            } catch (Exception ex) {
                // Unlike the other methods, only the message is passed on here, without the type
                // name.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT) {
            object[] oParam;

            // A DBNull input becomes { "" }; any other value must be an object[], or the cast
            // throws before the try.
            if (pDataIN is DBNull) {
                oParam = new object[] { "" };
            } else {
                oParam = (object[])pDataIN;
            }

            try {
                object[] t_data_out;
                int valor = com.Generic(oParam, out t_data_out);
                pDataOUT = t_data_out;
                return valor;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
            // Neither a communication error nor a timeout triggers a reconnect here; both report
            // the type name followed by Message.
            throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor() {
            try {
                return com.BuscarFechaServidor();
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                // From here on, the type name and the message are separated by two spaces.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Follows the BuscarFechaServidor pattern: no reconnect, and the failure is reported with
        /// Message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg) {
            try {
                com.ActualizarSalidas(pStCodProg);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                // The cast happens inside the try, so a non-array input is reported through the
                // generic handler as an InvalidCastException.
                object[] t_data = (object[])pArrPrograma;
                object[] t_data_out;
                com.BuscarPathProgramaArreglo(t_data, pStParams, pStTipUsua,
                    pStCodUsua, out t_data_out);
                // The service's object[] result is handed back as a plain object so that COM
                // receives it as a variant array.
                pDataOUT = t_data_out;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the input to object[] inside the try and reports failures without a reconnect,
        /// like AsignaEmpresa below.
        /// </summary>
        public int GenerarRMT(object pDataIN) {
            try {
                object[] t_data = (object[])pDataIN;
                return com.GenerarRMT(t_data);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN) {
            try {
                object[] t_data = (object[])pDataIN;
                com.AsignaEmpresa(t_data);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Captura timeout y realiza un nuevo login
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            try {
                object[] t_data = (object[])pDataIN;
                object[] t_data_out;
                int Valor = com.EjecutarSQL(t_data, out t_data_out, out pStError);
                pDataOUT = t_data_out;
                return Valor;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                // The input is cast again because the locals declared inside the try are out of
                // scope in the catch. The single retry uses the rebuilt channel and the new login.
                InicializaServer();
                object[] t_data = (object[])pDataIN;
                object[] t_data_out;
                int Valor = com.EjecutarSQL(t_data, out t_data_out, out pStError);
                pDataOUT = t_data_out;
                return Valor;
            } catch (TimeoutException ex) {
                InicializaServer();
                object[] t_data = (object[])pDataIN;
                object[] t_data_out;
                int Valor = com.EjecutarSQL(t_data, out t_data_out, out pStError);
                pDataOUT = t_data_out;
                return Valor;
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        // Vuelve a inicializar el Application Server y realiza ProgramLogin
        private void InicializaServer() {
            // The channel must be rebuilt before the login, since the login runs on com and the
            // service contract requires a session.
            Set_Appserver(g_address, g_service);
            // A result of 1 is treated as a failed login. A result of 0, which ProgramLogin
            // returns on a connection failure, does not throw here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The arguments are stored before the channel is built, so InicializaServer can rebuild
        /// the same endpoint. The previous channel, often faulted, is aborted once the new one is
        /// built.
        /// </summary>
        public void Set_Appserver(string address, string service) {
            g_address = address;
            g_service = service;

            IDataGatewayService previous = com;
            com = new ServiceWrapper<IDataGatewayService>(address,service).Channel;
            // Abort is used because Close throws on a faulted channel. The cast relies on WCF
            // channel proxies implementing IClientChannel.
            if (previous != null) ((IClientChannel)previous).Abort();
        }

        public void Dispose() {
            if (com != null) {
                // A faulted channel can only be aborted, while a healthy one is closed normally.
                // com is left in place afterwards.
                if (((IClientChannel)com).State == CommunicationState.Faulted) {
                    ((IClientChannel)com).Abort();
                } else {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
