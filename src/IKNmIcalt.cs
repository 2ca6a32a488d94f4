using System;
using System.Runtime.InteropServices;

namespace KNmIcaltBD
{
    /// <summary>
    /// COM contract seen by the legacy client; members and their order define the vtable, so only
    /// add members at the end.
    /// </summary>
    [ComVisible(true), Guid("7B3B50BE-79CA-48AB-8711-BDC5257049C1")]
    public interface IKNmIcalt
    {

        /// <summary>
        /// Must be called first: it creates the channel that every other member uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Its input is kept and replayed by the automatic reconnect logic.
        /// </summary>
        int ProgramLogin(object p_data_in,
        out object p_data_out,
        out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        // busca la fecha actual del servidor
        DateTime BuscarFechaServidor();

        // actualiza las salidas del programa
        void ActualizarSalidas(string pStCodProg);

        // busca la ruta del programa
        void BuscarPathProgramaArreglo(object pArrPrograma,
        string pStParams, string pStTipUsua, string pStCodUsua,
        out object pDataOUT);

        int GenerarRMT(object pDataIN);

        // asigna la empresa
        void AsignaEmpresa(object pDataIN);

        // ejecuta sql
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

}
