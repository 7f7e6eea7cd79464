// Plain stand-in for the application server that KBpMopre talks to, which is a whole host program
// and is not rebuilt here. It serves IKBpMopreWCF over net.tcp, asks for ProgramLogin before any
// other call of a session, and answers each call from the call's own input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KBpMopreBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKBpMopre : IKBpMopreWCF
    {
        /// <summary>
        /// Provider names that AS_ calls to this server named, for AS_GetProviderNames.
        /// </summary>
        private static readonly List<string> proveedores = new List<string>();
        private bool logueado;

        public static void Main(string[] args)
        {
            ServiceHost host = Start(args[0], args[1]);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address.Uri);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static ServiceHost Start(string address, string path)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKBpMopre));
            host.AddServiceEndpoint(typeof(IKBpMopreWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + address + "/" + path);
            host.Open();
            return host;
        }

        /// <summary>
        /// Refuses any call but ProgramLogin until the session has logged in, then writes the call
        /// to the console and returns the same line: the operation and its arguments, object[]
        /// items listed.
        /// </summary>
        private string Anota(string operacion, params object[] argumentos)
        {
            if (operacion != "ProgramLogin" && !logueado)
            {
                throw new FaultException(operacion + ": debe ingresar con ProgramLogin antes");
            }
            string texto = operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")";
            Console.WriteLine(texto);
            return texto;
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
            {
                return "{ " + string.Join(", ", arreglo.Select(Texto)) + " }";
            }
            return valor == null ? "null" : valor.ToString();
        }

        private string AnotaProveedor(string operacion, string ProviderName, params object[] argumentos)
        {
            string texto = Anota(operacion, new object[] { ProviderName }.Concat(argumentos).ToArray());
            lock (proveedores)
            {
                if (!proveedores.Contains(ProviderName))
                {
                    proveedores.Add(ProviderName);
                }
            }
            return texto;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            AnotaProveedor("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Count;
            return AnotaProveedor("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return AnotaProveedor("AS_DataRequest", ProviderName, new object[] { Data });
        }

        public object AS_GetProviderNames()
        {
            Anota("AS_GetProviderNames");
            lock (proveedores)
            {
                return string.Join(",", proveedores);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return AnotaProveedor("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return AnotaProveedor("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = AnotaProveedor("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Anota("ProgramLogin", new object[] { pDataIN });
            string usuario = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(usuario))
            {
                pDataOUT = null;
                pStError = "Usuario no indicado";
                return 1;
            }
            logueado = true;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Anota("Generic", new object[] { pDataIN });
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Anota("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Anota("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Anota("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)string.Join(" ", Texto(p), pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Anota("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Anota("AsignaEmpresa", new object[] { pDataIN });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Anota("EjecutarSQL", new object[] { pDataIN });
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
