/*
 * Declares the COM-visible operations, under a fixed interface GUID, that KNmPgnmg forwards to the
 * WCF service; arrays cross as plain object values and the implementation casts them to object[].
 */
using System;
using System.Runtime.InteropServices;
using KNmPgnmgBD.ServiceReference;


namespace KNmPgnmgBD
{
    [Guid("D00E093D-CF30-468C-A047-975D6C860FA1"),
    ComVisible(true)]
    public interface IProgramAccess
    {
        void    Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// KNmPgnmg treats a return of 1 as failure when it replays this login after a reconnect.
        /// </summary>
        Int32   ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        Int32   Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void    ActualizarSalidas(string pStCodProg);
        void   BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int     GenerarRMT(object pDataIN);
        void    AsignaEmpresa(object pDataIN);
        int     EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError);

    }
}
