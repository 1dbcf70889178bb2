// Sustituto del servidor de aplicaciones: atiende el contrato IKGnDfdocWCF por net.tcp en loopback,
// una instancia por sesion, y calcula cada respuesta a partir de sus entradas. Imprime una linea por
// cada llamada que recibe. Mono solo entrega al cliente el mensaje de una FaultException cuando
// IncludeExceptionDetailInFaults esta activo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KGnDfdocBD.ServiceReference;

namespace KGnDfdocServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KGnDfdocWCF : IKGnDfdocWCF
    {
        // Filas de cada proveedor, guardadas en memoria mientras vive el proceso
        private static readonly Dictionary<string, List<object>> filas = new Dictionary<string, List<object>>();
        private string usuario;
        private string empresa;

        public static ServiceHost Abrir(string direccion)
        {
            ServiceHost host = new ServiceHost(typeof(KGnDfdocWCF));
            host.AddServiceEndpoint(typeof(IKGnDfdocWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string direccion = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:8523/KGnDfdocWCF";
            Abrir(direccion);
            Console.WriteLine("Escuchando en " + direccion);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(",", arreglo) + "}";
        }

        // Imprime la llamada y exige que la sesion haya iniciado
        private void Llamada(string operacion, params object[] entradas)
        {
            Console.WriteLine(operacion + " " + string.Join(" ", entradas.Select(Texto)));
            if (operacion != "ProgramLogin" && usuario == null)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }

        private static List<object> Proveedor(string nombre)
        {
            List<object> lista;
            if (!filas.TryGetValue(nombre, out lista))
            {
                lista = new List<object>();
                filas[nombre] = lista;
            }
            return lista;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (filas)
            {
                Proveedor(ProviderName).Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (filas)
            {
                List<object> lista = Proveedor(ProviderName);
                object[] leidas = lista.Take(Count >= 0 ? Count : lista.Count).ToArray();
                RecsOut = leidas.Length;
                return string.Join("\n", leidas);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            lock (filas)
            {
                return string.Join(",", filas.Where(p => p.Value.Count > 0).Select(p => p.Key));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName, OwnerData);
            lock (filas)
            {
                return Proveedor(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (filas)
            {
                return Proveedor(ProviderName).Contains(Row) ? Row : null;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (filas)
            {
                Proveedor(ProviderName).Add(CommandText);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("ProgramLogin", (object)pDataIN);
            string lUsuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (lUsuario == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario no valido";
                return 1;
            }
            usuario = lUsuario;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Programa vacio");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", (object)pDataIN);
            string lEmpresa = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (lEmpresa == "")
            {
                throw new FaultException("Empresa vacia");
            }
            empresa = lEmpresa;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", (object)pDataIN);
            if (pDataIN.Length == 0 || Convert.ToString(pDataIN[0]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacia";
                return 0;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
