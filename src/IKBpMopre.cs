/*
 * COM-visible contract, with a fixed interface GUID, for the operations KBpMopre offers besides
 * the IAppServer methods. Array arguments are typed object so COM clients can pass variants, which
 * the class casts to object arrays before calling the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpMopreBD
{

    [ComVisible(true)]
    [Guid("8EAF3C04-48EA-4521-B351-27E51C40A931")]
    public interface IKBpMopre
    {
        void Set_Appserver(string direccion,string servicio);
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
