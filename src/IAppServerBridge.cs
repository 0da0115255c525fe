/*
 * Declares the COM-visible operations that ComAppServerBridge offers besides IAppServer: choosing
 * the endpoint, logging in, and calls forwarded to the service operations of the same name. With
 * no InterfaceType attribute it is exposed as a dual interface, so the declaration order sets the
 * vtable slots that early-bound clients rely on.
 */
using System;
using System.Runtime.InteropServices;
using AppServerBridge.ServiceReference;
using KactusDiscovery;
namespace AppServerBridge
{
    [Guid("3D6FE62A-5649-4B00-B281-A8D8984E827C"), ComVisible(true)]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Must be called first, since every other member uses the channel it creates.
        /// </summary>
        void Set_Appserver(string hostPort, string serviceName);

        /// <summary>
        /// Its input is kept so the login can be replayed after a reconnect.
        /// </summary>
        int ProgramLogin(
                                       object p_data_in
                                      ,out object p_data_out 
                                      ,out string p_txtError 
                                      );

        int Generic(
                      object pDataIN
                     ,out object pDataOUT
                     );

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(
                                  string pStCodProg);

        void BuscarPathProgramaArreglo(
                                          object pArrPrograma 
                                         ,string pStParams
                                         ,string pStTipUsua
                                         ,string pStCodUsua
                                         , out object pDataOUT
                                         );
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// The only method on this interface that reconnects, after a connection loss or a timeout.
        /// It sends the statement again only after a connection loss.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
