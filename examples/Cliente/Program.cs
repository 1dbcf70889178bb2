// Ejemplo de cliente: hace la parte de un cliente COM de KGnDfdoc y llama una vez cada operacion.
// Argumentos: direccion del servidor, nombre DNS y usuario.
using System;
using System.Runtime.InteropServices;
using KGnDfdocBD;
using Midas;

namespace Cliente
{
    public class Program
    {
        /// <summary>
        /// Formats a result for the console: an object array becomes its elements joined by commas
        /// in braces, so new object[] { "ana", 7 } prints as {ana,7}; any other value goes through
        /// Convert.ToString, which gives an empty string for null.
        /// </summary>
        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(",", arreglo) + "}";
        }

        /// <summary>
        /// Only COMException is caught, so one failing operation does not stop the later ones,
        /// while any other exception ends the program.
        /// </summary>
        private static void Probar(string operacion, Func<object> llamada)
        {
            try
            {
                Console.WriteLine(operacion + ": " + Texto(llamada()));
            }
            catch (COMException ex)
            {
                Console.WriteLine(operacion + ": COMException " + ex.Message);
            }
        }

        public static int Main(string[] args)
        {
            // With fewer than three arguments the user is empty; args[0] and args[1] are read
            // without a check.
            string usuario = args.Length > 2 ? args[2] : "";
            KGnDfdoc cliente = new KGnDfdoc();
            IAppServer appServer = cliente;
            object salida;
            string error;
            int contador;
            // Both are passed by ref to several AS_ calls, so whatever one call leaves in them is
            // what the next call sends.
            object owner = "";
            object parametros = "";

            cliente.Set_Appserver(args[0], args[1]);
            int estado = cliente.ProgramLogin(new object[] { usuario }, out salida, out error);
            Console.WriteLine("ProgramLogin: " + estado + " " + Texto(salida));
            // Only a status of 1 stops the run, disposing the client and exiting with code 1.
            if (estado == 1)
            {
                Console.WriteLine("Error: " + error);
                cliente.Dispose();
                return 1;
            }

            // Operations that return nothing answer "ok" so Probar has a value to print.
            Probar("AsignaEmpresa", () => { cliente.AsignaEmpresa(new object[] { "EMP-" + usuario }); return "ok"; });
            Probar("BuscarFechaServidor", () => cliente.BuscarFechaServidor());
            Probar("Generic", () => cliente.Generic(new object[] { usuario, 1 }, out salida) + " " + Texto(salida));
            Probar("ActualizarSalidas", () => { cliente.ActualizarSalidas("PRG-" + usuario); return "ok"; });
            Probar("BuscarPathProgramaArreglo", () => { cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "kactus" }, "", "U", usuario, out salida); return salida; });
            Probar("GenerarRMT", () => cliente.GenerarRMT(new object[] { usuario, "RMT" }));
            Probar("EjecutarSQL", () => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error) + " " + Texto(salida) + " " + error);
            Probar("AS_ApplyUpdates", () => appServer.AS_ApplyUpdates("filas", "fila de " + usuario, 0, out contador, ref owner));
            Probar("AS_Execute", () => { appServer.AS_Execute("filas", "UPDATE " + usuario, ref parametros, ref owner); return "ok"; });
            // contador is read after AS_GetRecords assigns it, since the concatenation evaluates
            // left to right.
            Probar("AS_GetRecords", () => appServer.AS_GetRecords("filas", -1, out contador, 0, "", ref parametros, ref owner) + " (" + contador + " filas)");
            Probar("AS_GetProviderNames", () => appServer.AS_GetProviderNames());
            Probar("AS_GetParams", () => appServer.AS_GetParams("filas", ref owner));
            Probar("AS_RowRequest", () => appServer.AS_RowRequest("filas", "fila de " + usuario, 0, ref owner));
            Probar("AS_DataRequest", () => appServer.AS_DataRequest("filas", new object[] { usuario, 2 }));
            cliente.Dispose();
            return 0;
        }
    }
}
