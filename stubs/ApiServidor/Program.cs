// Starts the API stand-in: ApiServidor.exe <port> <data folder>
using System;
using System.Threading;

namespace ApiServidor
{
    static class Program
    {
        static void Main(string[] args)
        {
            ServidorApi servidor = new ServidorApi(int.Parse(args[0]), args[1]);
            servidor.Start();
            Console.WriteLine("ApiServidor on http://127.0.0.1:" + args[0] + "/ with data in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
