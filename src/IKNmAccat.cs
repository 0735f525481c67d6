/*
 * Declares the COM-visible interface, under a fixed GUID, through which COM clients choose the
 * server, log in and make the business calls that KNmAccat forwards to the WCF service; its object
 * parameters carry COM variants such as arrays or DBNull.
 */
namespace KNmAccatBD
{
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;

    [Guid("D70CD2FB-EBC1-472D-B4BD-FEE26D26D137")]
    [ComVisible(true)]
    public interface IKNmAccat
    {
        //involucrados en el cliente
        void Set_Appserver(string servidor,string puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams ,string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
