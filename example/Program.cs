/*
 * Drives the bridge the way a client program would: it points the bridge at the host and port
 * given on the command line, logs in with the user and password, and then makes a run of provider
 * and Kactus calls, printing each result. Every call after login goes through Mostrar, so a call
 * that throws only prints its message and the rest still run.
 */
using System;
using System.Linq;
using KNmCnObrBD;

namespace Example
{
    // Plays the Delphi MIDAS client's part: dotnet run --project example -- HOST PORT USER PASSWORD
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var bridge = new KNmCnObr())
            {
                bridge.Set_Appserver(args[0], args[1]);
                int login = bridge.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
                Console.WriteLine("ProgramLogin: " + login + " " + Texto(datos) + " " + error);
                // Only a result of 1 ends the run, with exit code 1; any other login result goes
                // on to the calls below.
                if (login == 1)
                {
                    return 1;
                }
                object owner = null;
                object parametros = DBNull.Value;
                Mostrar("AS_ApplyUpdates", () => bridge.AS_ApplyUpdates("Empleados", new object[] { new object[] { 1, "Ana Perez" } }, 0, out int errores, ref owner));
                Mostrar("AS_GetRecords", () => bridge.AS_GetRecords("Empleados", -1, out int registros, 0, "", ref parametros, ref owner));
                Mostrar("AS_GetProviderNames", () => bridge.AS_GetProviderNames());
                Mostrar("BuscarFechaServidor", () => bridge.BuscarFechaServidor());
                Mostrar("EjecutarSQL", () => bridge.EjecutarSQL(new object[] { "SELECT * FROM Empleados" }, out object salida, out string errorSql) + " " + Texto(salida) + " " + errorSql);
            }
            return 0;
        }

        private static void Mostrar(string nombre, Func<object> llamada)
        {
            try
            {
                Console.WriteLine(nombre + ": " + Texto(llamada()));
            }
            catch (Exception ex)
            {
                Console.WriteLine(nombre + ": " + ex.Message);
            }
        }

        private static string Texto(object valor)
        {
            // Nested arrays print recursively, so the delta {{1, "Ana Perez"}} becomes "[[1, Ana
            // Perez]]"; any other value goes through Convert.ToString, which turns null into an
            // empty string.
            return valor is object[] items ? "[" + string.Join(", ", items.Select(Texto)) + "]" : Convert.ToString(valor);
        }
    }
}
