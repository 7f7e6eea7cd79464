using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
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
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            direccion = "127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorKBpMopre.Start(direccion, "KBpMopreWCF");
        }

        public void Dispose()
        {
            kbpmopre.Dispose();
            host.Abort();
        }

        private int Ingresar(string usuario, out object dataOut, out string txtError)
        {
            kbpmopre.Set_Appserver(direccion, "KBpMopreWCF");
            return kbpmopre.ProgramLogin(new object[] { usuario }, out dataOut, out txtError);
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
    }
}
