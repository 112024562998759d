/*
 * Declares the COM-visible contract through which COM clients reach the remote service. Array data
 * crosses as plain object, extra results come back through out parameters, and Set_Appserver sets
 * the endpoint the others use.
 */
using System;
using System.Runtime.InteropServices;

[Guid("D919AB46-E21B-498F-90F0-95D2A270E8B0")]
[ComVisible(true)]
public interface IAppServerGateway
{
    void Set_Appserver(string server, string port);
    int  ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
    int  Generic(object pDataIN, out object pDataOUT);
    DateTime BuscarFechaServidor();
    void ActualizarSalidas(string pStCodProg);
    void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(object pDataIN);
    void AsignaEmpresa(object pDataIN);
    int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
}
