using System;
using System.Threading;

namespace KactusServer
{
    public static class Program
    {
        // dotnet run --project stubs/KactusServer -- PORT
        public static void Main(string[] args)
        {
            var servidor = new ServidorKactus(int.Parse(args[0]));
            Console.WriteLine("Servidor Kactus (stand-in) en net.tcp://127.0.0.1:" + servidor.Puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
