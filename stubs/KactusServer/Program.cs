using System;
using System.IO;
using System.Threading;

namespace KactusServer
{
    public static class Program
    {
        // dotnet run --project stubs/KactusServer -- PORT CERT.pem
        public static void Main(string[] args)
        {
            var servidor = new ServidorKactus(int.Parse(args[0]));
            File.WriteAllText(args[1], ServidorKactus.Certificado.ExportCertificatePem());
            Console.WriteLine("Servidor Kactus (stand-in) en net.tcp://localhost:" + servidor.Puerto + "/, certificado en " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
