/*
 * Integration tests that run the in-process KGnDfdocWCF server on a free loopback port and drive
 * KGnDfdoc against it, both through its own methods and through IAppServer. xUnit builds a new
 * instance for each test, so the constructor gives every test its own host and Dispose aborts it.
 * Server faults are expected to reach the caller as a COMException carrying the fault's text. The
 * server keeps rows in a static dictionary shared by every host in the process, so each test
 * writes to its own provider name.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KGnDfdocBD;
using KGnDfdocServer;
using Midas;
using Xunit;

namespace KGnDfdocBD.Tests
{
    public class KGnDfdocTests : IDisposable
    {
        private readonly string direccion;
        /// <summary>
        /// Not readonly because the session-drop test replaces the host, and Dispose must abort
        /// whichever one is current.
        /// </summary>
        private ServiceHost host;

        public KGnDfdocTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so the server can
            // bind that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            direccion = "net.tcp://127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port + "/KGnDfdocWCF";
            libre.Stop();
            host = KGnDfdocWCF.Abrir(direccion);
        }

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// Returns a client whose session is already open: the assertion fails the test unless
        /// login returns 0.
        /// </summary>
        private KGnDfdoc Conectar(string usuario)
        {
            KGnDfdoc cliente = new KGnDfdoc();
            cliente.Set_Appserver(direccion, "localhost");
            object salida;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { usuario }, out salida, out error));
            return cliente;
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaVacio()
        {
            KGnDfdoc cliente = new KGnDfdoc();
            cliente.Set_Appserver(direccion, "localhost");
            object salida;
            string error;
            // The rejected login leaves the client usable, and a later login answers the user name
            // as the first output element.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out salida, out error));
            Assert.Equal("Usuario no valido", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out salida, out error));
            Assert.Equal("ana", ((object[])salida)[0]);
            Assert.Equal("", error);
        }

        [Fact]
        public void IAppServer_EscribeYLeeFilas()
        {
            IAppServer cliente = Conectar("ana");
            object owner = "";
            object parametros = "";
            int contador;
            // The server returns null here, and the client is expected to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("pruebaFilas", "uno", 0, out contador, ref owner));
            Assert.Equal(0, contador);
            cliente.AS_Execute("pruebaFilas", "dos", ref parametros, ref owner);
            // Rows keep insertion order, the AS_ApplyUpdates one then the AS_Execute one; a Count
            // of -1 reads all of them joined by newlines ("uno\ndos", contador 2), while a Count
            // of 1 gives only "uno".
            Assert.Equal("uno\ndos", cliente.AS_GetRecords("pruebaFilas", -1, out contador, 0, "", ref parametros, ref owner));
            Assert.Equal(2, contador);
            Assert.Equal("uno", cliente.AS_GetRecords("pruebaFilas", 1, out contador, 0, "", ref parametros, ref owner));
            Assert.Equal(1, contador);
            Assert.Contains("pruebaFilas", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, cliente.AS_GetParams("pruebaFilas", ref owner));
            Assert.Equal("dos", cliente.AS_RowRequest("pruebaFilas", "dos", 0, ref owner));
            Assert.Null(cliente.AS_RowRequest("pruebaFilas", "tres", 0, ref owner));
            Assert.Equal("a,1", cliente.AS_DataRequest("pruebaFilas", new object[] { "a", 1 }));
        }

        [Fact]
        public void AS_GetRecords_EnvuelveValorYNoDevuelveParametros()
        {
            IAppServer cliente = Conectar("ana");
            object owner = "";
            object parametros = 5;
            int contador;
            // An empty provider gives an empty string, and Params comes back as an empty string
            // whether 5 or DBNull.Value was passed.
            Assert.Equal("", cliente.AS_GetRecords("pruebaVacia", -1, out contador, 0, null, ref parametros, ref owner));
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            cliente.AS_GetRecords("pruebaVacia", -1, out contador, 0, "", ref parametros, ref owner);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void MetodosDeNegocio()
        {
            KGnDfdoc cliente = Conectar("ana");
            object salida;
            string error;
            // Generic answers the length of the array it received: two elements give 2 and are
            // echoed; DBNull.Value gives 1, so it reaches the server as a one-element array.
            Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out salida));
            Assert.Equal(new object[] { "a", 7 }, (object[])salida);
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            cliente.ActualizarSalidas("PRG");
            cliente.BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "U", "ana", out salida);
            Assert.Equal(new object[] { "nomina.exe" }, (object[])salida);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
            cliente.AsignaEmpresa(new object[] { "EMP" });
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal("", error);
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia vacia", error);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            // The server refuses any call on a session without a login, and its fault text becomes
            // the COMException message.
            KGnDfdoc sinSesion = new KGnDfdoc();
            sinSesion.Set_Appserver(direccion, "localhost");
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => sinSesion.GenerarRMT(new object[0])).Message);
            KGnDfdoc cliente = Conectar("ana");
            Assert.Equal("Empresa vacia", Assert.Throws<COMException>(() => cliente.AsignaEmpresa(new object[] { "" })).Message);
            Assert.Equal("Programa vacio", Assert.Throws<COMException>(() => cliente.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void Generic_NoEnvuelveEntradaQueNoEsArreglo()
        {
            KGnDfdoc cliente = Conectar("ana");
            object salida;
            // A string argument fails on the client with InvalidCastException, which is not turned
            // into a COMException.
            Assert.Throws<InvalidCastException>(() => cliente.Generic("a", out salida));
        }

        [Fact]
        public void CaidaDeSesion_AS_GetRecordsReconectaYFechaAvisaInactividad()
        {
            IAppServer registros = Conectar("ana");
            KGnDfdoc fecha = Conectar("luis");
            // Aborting and reopening the host on the same address leaves both sessions' channels
            // dead.
            host.Abort();
            host = KGnDfdocWCF.Abrir(direccion);
            object owner = "";
            object parametros = "";
            int contador;
            // A new server session rejects every call but ProgramLogin, so an empty string here
            // means the client reconnected and logged in again; BuscarFechaServidor instead
            // reports the drop as an inactivity COMException.
            Assert.Equal("", registros.AS_GetRecords("pruebaCaida", -1, out contador, 0, "", ref parametros, ref owner));
            COMException ex = Assert.Throws<COMException>(() => fecha.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        // Consola que retarda en el servidor las escrituras y guarda las lineas que recibe
        private class ServidorLento : System.IO.StringWriter
        {
            /// <summary>
            /// The server prints each call before handling it, so this one-second delay holds
            /// AS_ApplyUpdates and EjecutarSQL on the server past the 300 ms client timeout, and
            /// the line is still recorded.
            /// </summary>
            public override void WriteLine(string valor)
            {
                if (valor.StartsWith("AS_ApplyUpdates") || valor.StartsWith("EjecutarSQL"))
                {
                    System.Threading.Thread.Sleep(1000);
                }
                base.WriteLine(valor);
            }
        }

        [Fact]
        public void RespuestaTardia_NoReenviaLaEscritura()
        {
            KGnDfdoc lotes = Conectar("ana");
            KGnDfdoc sql = Conectar("luis");
            // Un plazo corto en el canal hace que la respuesta llegue tarde, como en una red lenta
            foreach (KGnDfdoc cliente in new[] { lotes, sql })
            {
                ((IContextChannel)typeof(KGnDfdoc).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromMilliseconds(300);
            }
            // Console.Out is process-wide, so the in-process server writes here too; finally
            // restores the previous writer.
            System.IO.TextWriter consola = Console.Out;
            ServidorLento servidor = new ServidorLento();
            Console.SetOut(servidor);
            try
            {
                int contador;
                object owner = "";
                object salida;
                string error;
                // Both writes time out on the client; the three-second sleep leaves time for any
                // resent request to reach the server and be printed.
                Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => lotes.AS_ApplyUpdates("pruebaLenta", "uno", 0, out contador, ref owner)).Message);
                Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "UPDATE t" }, out salida, out error)).Message);
                System.Threading.Thread.Sleep(3000);
            }
            finally
            {
                Console.SetOut(consola);
            }
            string[] lineas = servidor.ToString().Split('\n');
            // One logged line per operation shows neither write was sent again after its timeout.
            Assert.Single(lineas, l => l.StartsWith("AS_ApplyUpdates"));
            Assert.Single(lineas, l => l.StartsWith("EjecutarSQL"));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KGnDfdoc cliente = Conectar("ana");
            cliente.Dispose();
            // After Dispose the channel is closed, so the next call fails with a COMException.
            Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { 1 }));
        }
    }
}
