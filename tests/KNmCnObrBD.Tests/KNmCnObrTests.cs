/*
 * Runs the bridge against an in-process ServidorKactus on loopback and checks what each call gives
 * back. xUnit makes a new instance for each test, so every test gets its own server on a free port
 * chosen by the OS, and the static constructor first writes the server certificate to kactus.pem.
 * Conectar returns a bridge that is already logged in, because the server refuses every other call
 * until ProgramLogin succeeds on that connection. Provider rows live in static dictionaries on the
 * server, so they outlast restarts and are shared between tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KactusServer;
using Xunit;

namespace KNmCnObrBD.Tests
{
    public class KNmCnObrTests : IDisposable
    {
        private ServidorKactus servidor = new ServidorKactus(0);

        static KNmCnObrTests()
        {
            File.WriteAllText("kactus.pem", ServidorKactus.Certificado.ExportCertificatePem());
        }

        public void Dispose()
        {
            servidor.Detener();
        }

        private KNmCnObr Conectar()
        {
            var bridge = new KNmCnObr();
            bridge.Set_Appserver("localhost", servidor.Puerto.ToString());
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "clave" }, out object datos, out string error));
            return bridge;
        }

        [Fact]
        public void ProgramLogin_EntraRechazaUsuarioVacioYReportaServidorAusente()
        {
            using (var bridge = new KNmCnObr())
            {
                bridge.Set_Appserver("localhost", servidor.Puerto.ToString());

                Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "clave" }, out object datos, out string error));
                // The server echoes only the first item, the user name, so datos holds no
                // password.
                Assert.Equal(new object[] { "admin" }, datos);

                // A second login on the same bridge with an empty user name gives 1 and the
                // server's message.
                Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
                Assert.Equal("Usuario no indicado", error);
            }

            // El certificado del servidor nombra a localhost: por 127.0.0.1 el bridge no lo acepta.
            using (var bridge = new KNmCnObr())
            {
                bridge.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
                // The certificate name failure is not thrown: ProgramLogin still returns 0, and
                // only error names the failure.
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "admin", "clave" }, out object datos, out string error));
                Assert.Contains("localhost", error);
            }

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

        [Fact]
        public void Proveedores_GuardanYDevuelvenFilas()
        {
            using (var bridge = Conectar())
            {
                object owner = null;
                var fila = new object[] { 7, "Ana" };
                // The server stores the delta as the rows of Cargos and returns null, which
                // arrives here as DBNull.Value.
                Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Cargos", new object[] { fila }, 0, out int errores, ref owner));
                Assert.Equal(0, errores);

                object parametros = "p1";
                // The server copies the Params it receives into OwnerData, so owner coming back as
                // {"p1"} shows that the bridge sent "p1" as a one-item array; the ref Params comes
                // back as an empty string.
                Assert.Equal(new object[] { fila }, bridge.AS_GetRecords("Cargos", -1, out int registros, 0, null, ref parametros, ref owner));
                Assert.Equal(1, registros);
                Assert.Equal("", parametros);
                Assert.Equal(new object[] { "p1" }, owner);

                parametros = DBNull.Value;
                bridge.AS_GetRecords("Cargos", -1, out registros, 0, "", ref parametros, ref owner);
                // A DBNull.Value Params reaches the server as {""}, as owner shows.
                Assert.Equal(new object[] { "" }, owner);

                // Contains rather than Equal, because the static rows may also hold providers
                // stored by other tests.
                Assert.Contains("Cargos", ((string)bridge.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void Proveedores_ParametrosFilaYDatos()
        {
            using (var bridge = Conectar())
            {
                object parametros = new object[] { "a", 2 };
                object owner = null;
                // AS_Execute keeps Params for Nomina and hands CommandText back through OwnerData;
                // AS_GetParams then returns the kept array.
                bridge.AS_Execute("Nomina", "EXEC liquidar", ref parametros, ref owner);
                Assert.Equal(new object[] { "a", 2 }, parametros);
                Assert.Equal("EXEC liquidar", owner);

                Assert.Equal(new object[] { "a", 2 }, bridge.AS_GetParams("Nomina", ref owner));

                Assert.Equal("fila", bridge.AS_RowRequest("Nomina", "fila", 3, ref owner));
                Assert.Equal(3, owner);

                Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("Nomina", DBNull.Value));
                Assert.Equal(new object[] { "d" }, bridge.AS_DataRequest("Nomina", new object[] { "d" }));
            }
        }

        [Fact]
        public void LlamadasKactus_DevuelvenLoEnviado()
        {
            using (var bridge = Conectar())
            {
                // Generic returns the number of items it receives; DBNull.Value arrives as the
                // one-item {""}, so the result is 1.
                Assert.Equal(1, bridge.Generic(DBNull.Value, out object salida));
                Assert.Equal(new object[] { "" }, salida);
                Assert.Equal(2, bridge.Generic(new object[] { "x", 1 }, out salida));
                Assert.Equal(new object[] { "x", 1 }, salida);

                // The server sends its own clock, so a one-minute window on either side absorbs
                // the delay of the call.
                Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                bridge.ActualizarSalidas("NM001");

                bridge.BuscarPathProgramaArreglo(new object[] { "nm" }, "-a", "ADM", "u1", out salida);
                // Each program is built as type, user and program joined by slashes, then a space
                // and the parameters: "ADM" + "/" + "u1" + "/" + "nm" + " " + "-a".
                Assert.Equal(new object[] { "ADM/u1/nm -a" }, salida);

                Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));

                // The company is a field of the session's service object, so AsignaEmpresa must
                // come before EjecutarSQL on the same connection; the result is that company
                // followed by the statement.
                bridge.AsignaEmpresa(new object[] { "E01" });
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out string error));
                Assert.Equal(new object[] { "E01", "SELECT 1" }, salida);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void SesionCaida_ReconectaYVuelveAIngresar()
        {
            using (var bridge = Conectar())
            {
                object owner = null;
                bridge.AS_ApplyUpdates("Sedes", new object[] { "Bogota" }, 0, out int errores, ref owner);
                int puerto = servidor.Puerto;
                // reiniciar stops the server, which closes its connections from the server side,
                // and opens a new one on the same port, whose sessions start without a login.
                Action reiniciar = () => { servidor.Detener(); servidor = new ServidorKactus(puerto); };

                reiniciar();
                object parametros = DBNull.Value;
                // Each call after a restart must succeed, so the bridge has to reconnect and log
                // in again by itself; Bogota is still there because the rows are static.
                Assert.Equal(new object[] { "Bogota" }, bridge.AS_GetRecords("Sedes", -1, out int registros, 0, "", ref parametros, ref owner));

                reiniciar();
                Assert.Contains("Sedes", ((string)bridge.AS_GetProviderNames()).Split(','));

                reiniciar();
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out string error));
            }
        }

        [Fact]
        public void ErroresDelServidor_LleganComoCOMException()
        {
            using (var bridge = Conectar())
            {
                object parametros = DBNull.Value, owner = null;
                // A FaultException thrown by the server reaches the caller as a COMException
                // carrying the same message.
                var ex = Assert.Throws<COMException>(() => bridge.AS_GetRecords("NoExiste", -1, out int registros, 0, "", ref parametros, ref owner));
                Assert.Equal("Proveedor desconocido: NoExiste", ex.Message);
            }
            using (var bridge = new KNmCnObr())
            {
                bridge.Set_Appserver("localhost", servidor.Puerto.ToString());
                var ex = Assert.Throws<COMException>(() => bridge.ActualizarSalidas("NM001"));
                Assert.Equal("Sesion no iniciada: ingrese con ProgramLogin", ex.Message);
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var bridge = Conectar();
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.GenerarRMT(new object[] { 1 }));
        }
    }
}
