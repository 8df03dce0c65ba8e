using System.Net;
using System.Net.Sockets;
using KactusServer;
using KNmCnObrBD;
using Xunit;

namespace KNmCnObrBD.Tests
{
    public class LoginTests
    {
        [Fact]
        public void ProgramLogin_EntraRechazaUsuarioVacioYReportaServidorAusente()
        {
            var servidor = new ServidorKactus(0);
            using (var bridge = new KNmCnObr())
            {
                bridge.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());

                Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "clave" }, out object datos, out string error));
                Assert.Equal(new object[] { "admin" }, datos);

                Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
                Assert.Equal("Usuario no indicado", error);
            }
            servidor.Detener();

            // Un puerto donde nada escucha: la rama del propio bridge devuelve 0 con el texto del error de conexión.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            using (var bridge = new KNmCnObr())
            {
                bridge.Set_Appserver("127.0.0.1", puerto.ToString());
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "clave" }, out object datos, out string error));
                Assert.Equal(0, datos);
                Assert.Contains(puerto.ToString(), error);
            }
        }
    }
}
