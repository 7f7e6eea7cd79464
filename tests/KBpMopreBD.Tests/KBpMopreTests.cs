using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using AppServer;
using KBpMopreBD;
using Xunit;

namespace KBpMopreBD.Tests
{
    /// <summary>
    /// KBpMopre joined to the stand-in application server, started in-process on a free port.
    /// </summary>
    public class KBpMopreTests : IDisposable
    {
        private readonly string direccion;
        private ServiceHost host;
        private readonly KBpMopre kbpmopre = new KBpMopre();

        public KBpMopreTests()
        {
            // Binding port 0 makes the OS pick a free port. The listener is stopped before the
            // host binds that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            direccion = "127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // The path must match the one Ingresar passes to Set_Appserver, or the channel finds
            // no endpoint.
            host = ServidorKBpMopre.Start(direccion, "KBpMopreWCF");
        }

        public void Dispose()
        {
            kbpmopre.Dispose();
            // Abort ends the host at once instead of waiting for open sessions to close, as Close
            // would.
            host.Abort();
        }

        /// <summary>
        /// Set_Appserver comes first so that ProgramLogin has a channel to go through.
        /// </summary>
        private int Ingresar(string usuario, out object dataOut, out string txtError)
        {
            kbpmopre.Set_Appserver(direccion, "KBpMopreWCF");
            return kbpmopre.ProgramLogin(new object[] { usuario }, out dataOut, out txtError);
        }

        /// <summary>
        /// Used by tests that only need a logged-in session and ignore what the login returns.
        /// </summary>
        private void Ingresar()
        {
            object dataOut;
            string txtError;
            Ingresar("usuario1", out dataOut, out txtError);
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaVacio()
        {
            object dataOut;
            string txtError;
            Assert.Equal(0, Ingresar("usuario1", out dataOut, out txtError));
            Assert.Equal(new object[] { "usuario1" }, (object[])dataOut);

            Assert.Equal(1, kbpmopre.ProgramLogin(new object[] { "" }, out dataOut, out txtError));
            Assert.Equal("Usuario no indicado", txtError);
        }

        [Fact]
        public void AS_GetRecords_EnvuelveParamsYDevuelveRecsOut()
        {
            Ingresar();
            int recsOut;
            // With parametros 5 the server logs { 5 }, so a single value is sent wrapped in an
            // array. The empty slot before it means the null CommandText arrived as an empty
            // string, since the server writes a real null as "null".
            object parametros = 5, ownerData = "dueno";
            Assert.Equal("AS_GetRecords(Clientes, 10, 0, , { 5 }, dueno)",
                kbpmopre.AS_GetRecords("Clientes", 10, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal(10, recsOut);
            Assert.Equal("", parametros);

            // DBNull.Value is sent as an empty array, which the server writes as "{  }".
            parametros = DBNull.Value;
            Assert.Equal("AS_GetRecords(Clientes, 3, 0, select, {  }, dueno)",
                kbpmopre.AS_GetRecords("Clientes", 3, out recsOut, 0, "select", ref parametros, ref ownerData));
        }

        [Fact]
        public void AS_ApplyUpdates_RespuestaNulaEsDBNull()
        {
            Ingresar();
            int errorCount;
            object ownerData = "dueno";
            Assert.Equal(DBNull.Value, kbpmopre.AS_ApplyUpdates("Clientes", "delta", 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("delta", ownerData);
        }

        [Fact]
        public void PedidosAlProveedor()
        {
            Ingresar();
            object ownerData = "dueno";
            // As with Params, DBNull.Value for Data arrives as an empty array.
            Assert.Equal("AS_DataRequest(Clientes, {  })", kbpmopre.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal("AS_GetParams(Nomina, dueno)", kbpmopre.AS_GetParams("Nomina", ref ownerData));
            Assert.Equal("AS_RowRequest(Clientes, fila, 2, dueno)", kbpmopre.AS_RowRequest("Clientes", "fila", 2, ref ownerData));
            // The provider list is static in the server, so it also holds names from earlier
            // tests. The test therefore checks only that Nomina is present.
            Assert.Contains("Nomina", ((string)kbpmopre.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_Execute_DevuelveParams()
        {
            Ingresar();
            object parametros = 7, ownerData = "dueno";
            kbpmopre.AS_Execute("Clientes", "update", ref parametros, ref ownerData);
            Assert.Equal("AS_Execute(Clientes, update, 7, dueno)", parametros);
        }

        [Fact]
        public void Generic_DevuelveArregloYCantidad()
        {
            Ingresar();
            object dataOut;
            Assert.Equal(1, kbpmopre.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            Assert.Equal(2, kbpmopre.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Ingresar();
            // The two-minute window allows for a slow call, since client and server read the same
            // machine clock.
            Assert.InRange(kbpmopre.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            Ingresar();
            // Neither call returns anything, so the test passes if neither throws.
            kbpmopre.ActualizarSalidas("PROG1");
            kbpmopre.AsignaEmpresa(new object[] { "EMP1" });
        }

        [Fact]
        public void BuscarPathGenerarRMTYEjecutarSQL_RespondenDesdeLaEntrada()
        {
            Ingresar();
            object dataOut;
            kbpmopre.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "par", "A", "U1", out dataOut);
            Assert.Equal(new object[] { "P1 par A U1", "P2 par A U1" }, (object[])dataOut);
            Assert.Equal(3, kbpmopre.GenerarRMT(new object[] { 1, 2, 3 }));
            string stError;
            Assert.Equal(0, kbpmopre.EjecutarSQL(new object[] { "select 1" }, out dataOut, out stError));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            Assert.Equal("", stError);
        }

        [Fact]
        public void FallaDelServicioYFaltaDeCanal_SonCOMException()
        {
            object dataOut;
            // Without Set_Appserver there is no channel, and the call still surfaces as
            // COMException.
            Assert.Throws<COMException>(() => kbpmopre.Generic(new object[] { 1 }, out dataOut));

            kbpmopre.Set_Appserver(direccion, "KBpMopreWCF");
            // With a channel but no login, the server's FaultException text becomes the
            // COMException message unchanged.
            COMException exc = Assert.Throws<COMException>(() => kbpmopre.Generic(new object[] { 1 }, out dataOut));
            Assert.Equal("Generic: debe ingresar con ProgramLogin antes", exc.Message);
        }

        /// <summary>
        /// Stops the stand-in and starts it again on the same port, dropping the session.
        /// </summary>
        private void Reiniciar()
        {
            host.Abort();
            host = ServidorKBpMopre.Start(direccion, "KBpMopreWCF");
        }

        [Fact]
        public void ConexionCaida_ReconectaEIngresaDeNuevo()
        {
            Ingresar();
            Reiniciar();
            int recsOut;
            object parametros = 1, ownerData = "dueno";
            Assert.Equal("AS_GetRecords(Clientes, 1, 0, , { 1 }, dueno)",
                kbpmopre.AS_GetRecords("Clientes", 1, out recsOut, 0, null, ref parametros, ref ownerData));

            // Mono reports this drop as a timeout, so EjecutarSQL does not run the statement again,
            // but the next call finds the session rebuilt and logged in.
            Reiniciar();
            object dataOut;
            string stError;
            Assert.Throws<COMException>(() => kbpmopre.EjecutarSQL(new object[] { "select 1" }, out dataOut, out stError));
            Assert.Equal(0, kbpmopre.EjecutarSQL(new object[] { "select 1" }, out dataOut, out stError));
        }

        [Fact]
        public void ConexionCaida_SinReconexionEsCOMException()
        {
            Ingresar();
            Reiniciar();
            object dataOut;
            // Generic is not retried after the drop, so the failure reaches the caller.
            COMException exc = Assert.Throws<COMException>(() => kbpmopre.Generic(new object[] { 1 }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", exc.Message);

            // Logging in again rebuilds the session, and the second restart shows that AS_Execute
            // is not retried either.
            Ingresar();
            Reiniciar();
            object parametros = 7, ownerData = "dueno";
            Assert.Throws<COMException>(() => kbpmopre.AS_Execute("Clientes", "update", ref parametros, ref ownerData));
        }

        /// <summary>
        /// Console for the stand-in that holds each call but ProgramLogin for 3 s after writing it.
        /// </summary>
        private class ConsolaLenta : StringWriter
        {
            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                // ProgramLogin is not delayed, so Ingresar still finishes. Every other call is
                // written to the log before the 3 s wait, so a call counts as received even though
                // its reply misses the 1 s limit.
                if (!value.StartsWith("ProgramLogin"))
                {
                    Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// Makes the current channel give up on a reply after 1 s.
        /// </summary>
        private void AcortarEspera()
        {
            // Reads KBpMopre's private field com by name, so renaming that field breaks this
            // helper.
            object canal = typeof(KBpMopre).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kbpmopre);
            ((IContextChannel)canal).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void Vencimiento_NoReenviaCambiosNiSQL()
        {
            TextWriter consola = Console.Out;
            ConsolaLenta lenta = new ConsolaLenta();
            Console.SetOut(lenta);
            try
            {
                Ingresar();
                AcortarEspera();
                int errorCount;
                object ownerData = "dueno";
                Assert.Throws<COMException>(() => kbpmopre.AS_ApplyUpdates("Clientes", "delta", 0, out errorCount, ref ownerData));

                // Set again so the 1 s limit applies to whatever channel the field holds after the
                // first timeout.
                AcortarEspera();
                object dataOut;
                string stError;
                Assert.Throws<COMException>(() => kbpmopre.EjecutarSQL(new object[] { "insert" }, out dataOut, out stError));
            }
            finally
            {
                Console.SetOut(consola);
            }
            // Exactly one log line for each call shows that the request reached the server once
            // and was not sent again after the timeout.
            Assert.Single(Regex.Matches(lenta.ToString(), "AS_ApplyUpdates"));
            Assert.Single(Regex.Matches(lenta.ToString(), "EjecutarSQL"));
        }

        [Fact]
        public void Dispose_TrasConexionCaidaNoFalla()
        {
            Ingresar();
            Reiniciar();
            // Passes if Dispose does not throw on a channel whose server has gone away.
            kbpmopre.Dispose();
        }
    }
}
