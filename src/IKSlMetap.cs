using System;
using System.Runtime.InteropServices;

namespace KSlMetapBD
{
    /// <summary>
    /// COM clients bind to these members by position. Reordering or changing signatures breaks
    /// existing callers.
    /// </summary>
    [ComVisible(true), Guid("21490DBB-EAD4-4928-9D43-51E3D611E428")]
    public interface IKSlMetap
    {

        /// <summary>
        /// Must be called before any other member, because it creates the channel they all use.
        /// valueA is the application server's host and valueB its port.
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
}
