/*
 * Declares the COM interface for the client's own service operations, separate from the Midas
 * ones. Data travels as object so that COM callers can pass variant arrays, which the
 * implementation casts to object[].
 */
using System;
using System.Runtime.InteropServices;

namespace DataGateway {
    [ComVisible(true)]
    [Guid("BAAA9779-153C-4CAA-9AB7-EF883CFAE9C4")]
    public interface IDataGatewayClient {

        /// <summary>
        /// Builds the channel from address and service, which are also kept for reconnects.
        /// </summary>
        void Set_Appserver(string address, string service);
        /// <summary>
        /// Its input is stored for reconnects; the reconnect path treats a return value of 1 as a
        /// failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
