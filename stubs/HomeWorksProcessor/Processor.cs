// Stand-in for the lighting processor: a TCP server on 127.0.0.1 that takes a login, keeps load levels and reports them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HomeWorksProcessor
{
    public class Processor
    {
        private readonly TcpListener listener;
        private readonly string login;
        private readonly Dictionary<string, string> levels = new Dictionary<string, string>();
        private readonly List<StreamWriter> monitors = new List<StreamWriter>();
        // Every line received, in order.
        public readonly List<string> Received = new List<string>();

        // Port 0 takes any free port.
        public Processor(int port, string username, string password)
        {
            login = $"{username}, {password}";
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public static void Main(string[] args)
        {
            var processor = new Processor(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine($"HomeWorks processor stand-in on 127.0.0.1:{processor.Port}");
            Thread.Sleep(Timeout.Infinite);
        }

        private void serve(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                writer.Write("LOGIN: ");
                if (receive(reader) != login)
                {
                    writer.WriteLine("login incorrect");
                    return;
                }
                writer.WriteLine("login successful");
                try
                {
                    for (string line; (line = receive(reader)) != null;) command(line.Split(',', StringSplitOptions.TrimEntries), writer);
                }
                catch (IOException) { }
                lock (monitors) monitors.Remove(writer);
            }
        }

        private string receive(StreamReader reader)
        {
            var line = reader.ReadLine();
            if (line == null) return null;
            Console.WriteLine(line);
            lock (Received) Received.Add(line);
            return line;
        }

        private void command(string[] parts, StreamWriter writer)
        {
            lock (monitors)
            {
                if (parts[0] == "DLMON") monitors.Add(writer);
                else if (parts[0] == "FADEDIM" && parts.Length == 5)
                {
                    // Fade and delay fields (parts 2 and 3) are ignored and the level is stored
                    // and reported at once, unlike the processor, which fades to it over the given
                    // time.
                    levels[parts[4]] = parts[1];
                    foreach (var monitor in monitors) monitor.WriteLine($"DL, {parts[4]}, {parts[1]}");
                }
                else if (parts[0] == "RDL" && parts.Length == 2) writer.WriteLine($"DL, {parts[1]}, {levels.GetValueOrDefault(parts[1], "0")}");
            }
        }
    }
}
