/*
 * Declares the COM-visible interface, with a fixed GUID, that COM clients use to set the server
 * and port, log in, and run the remaining operations. Arrays are typed as plain Object so they
 * cross COM as variants, and the implementation casts them to Object[].
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KBiRexlaBD
{
    [ComVisible(true)]
    [Guid("550EAFF2-EF14-4D30-B204-D3E09D68C645")]
    public interface IKBiRexla
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }

}
