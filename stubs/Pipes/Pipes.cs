// Stand-in for the PipeServer and PipeClient named-pipe libraries, which are not served.
// Real messages over System.IO.Pipes, one line of text each; the \\.\pipe\ prefix of PipeName is dropped.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace PipeServer
{
    public class Server
    {
        public delegate void MessageReceivedHandler(Client client, string message);
        public event MessageReceivedHandler MessageReceived;

        public string PipeName { get; set; }

        private readonly List<Client> clients = new List<Client>();

        public class Client
        {
            internal StreamWriter escriptor;
        }

        public void Start()
        {
            // A program that ended without closing its pipe leaves the socket file behind.
            File.Delete(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + PipeClient.Client.NomPipe(PipeName)));
            new Thread(Escoltar) { IsBackground = true }.Start();
        }

        private void Escoltar()
        {
            while (true)
            {
                NamedPipeServerStream pipe = new NamedPipeServerStream(PipeClient.Client.NomPipe(PipeName), PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                pipe.WaitForConnection();
                Client client = new Client { escriptor = new StreamWriter(pipe) { AutoFlush = true } };
                lock (clients) clients.Add(client);
                new Thread(() =>
                {
                    PipeClient.Client.Llegir(pipe, missatge =>
                    {
                        MessageReceivedHandler handler = MessageReceived;
                        if (handler != null) handler(client, missatge);
                    });
                    lock (clients) clients.Remove(client);
                }) { IsBackground = true }.Start();
            }
        }

        public void SendMessage(string message)
        {
            lock (clients)
            {
                foreach (Client client in clients.ToArray())
                {
                    try { client.escriptor.WriteLine(message); }
                    catch (IOException) { clients.Remove(client); }
                }
            }
        }
    }
}

namespace PipeClient
{
    public class Client
    {
        public delegate void MessageReceivedHandler(string message);
        public event MessageReceivedHandler MessageReceived;

        public string PipeName { get; set; }

        private StreamWriter escriptor;

        internal static string NomPipe(string pipeName)
        {
            return pipeName.Replace(@"\\.\pipe\", "");
        }

        internal static void Llegir(Stream pipe, Action<string> rebut)
        {
            try
            {
                StreamReader lector = new StreamReader(pipe);
                string missatge;
                while ((missatge = lector.ReadLine()) != null) rebut(missatge);
            }
            catch (IOException) { }
        }

        public void Connect()
        {
            NamedPipeClientStream pipe = new NamedPipeClientStream(".", NomPipe(PipeName), PipeDirection.InOut);
            pipe.Connect(5000);
            escriptor = new StreamWriter(pipe) { AutoFlush = true };
            new Thread(() => Llegir(pipe, missatge =>
            {
                MessageReceivedHandler handler = MessageReceived;
                if (handler != null) handler(missatge);
            })) { IsBackground = true }.Start();
        }

        public void SendMessage(string message)
        {
            escriptor.WriteLine(message);
        }
    }
}
