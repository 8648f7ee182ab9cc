/*
 * Holds the TCP link to the processor. login opens a connection, sends "username, password" as one
 * line and reads lines until one ends in a success or failure phrase. Link then removes the read
 * timeout, sends DLMON and starts a background thread that turns DL lines into light levels and
 * calls onUpdate. client, reader and writer are replaced on every login. A reading thread compares
 * its own connection with the current client to tell whether it is still the live one, and stays
 * silent once it is not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.Lutron
{
    // The link to the processor: logs in, turns on its level reports and offers its lights.
    public class SOLNOTECHomeWorks : IDisposable
    {
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action onInvalidIP, onInvalidLogin, onEnd;
        public Action<SOLNOTECBaseDevice> onAdd, onUpdate;
        private Action<string> onConsole;
        private bool testing;
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;
        private readonly List<HomeWorksLight> lights = new List<HomeWorksLight>();

        public void setConsole(Action<string> console)
        {
            onConsole = console;
        }

        // When testing, the console shows every line sent and received.
        public void setTesting(bool testing)
        {
            this.testing = testing;
        }

        public bool isConnected => client?.Connected == true;

        // Null when the processor does not answer, else whether it takes the login.
        public bool? checkLogin(string host, int port, string username, string password)
        {
            // Uses a 5-second timeout and always disposes, so the check leaves no connection open.
            var valid = login(host, port, username, password, 5);
            Dispose();
            return valid;
        }

        private bool? login(string host, int port, string username, string password, int timeout)
        {
            // Any earlier connection is closed first. Its reading thread then sees that it is no
            // longer current.
            Dispose();
            try
            {
                client = new TcpClient();
                // Wait takes milliseconds: a timeout of 5 waits 5000 ms, and false means no
                // answer. A refused connection makes Wait throw, which the catch turns into null.
                if (!client.ConnectAsync(host, port).Wait(timeout * 1000)) return null;
                // During login, a silent processor makes ReadLine throw after the timeout, and the
                // catch below turns that into null.
                client.ReceiveTimeout = timeout * 1000;
                reader = new StreamReader(client.GetStream());
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                send($"{username}, {password}");
                // Lines that end in neither phrase are skipped. The end of the stream ends the
                // loop and gives null.
                for (string line; (line = receive(reader)) != null;)
                {
                    if (line.EndsWith("login successful")) return true;
                    if (line.EndsWith("login incorrect")) return false;
                }
            }
            catch (Exception e)
            {
                onConsole?.Invoke($"SOLNOTECHomeWorks.login({host}, {port}) {e.GetBaseException().Message}");
            }
            return null;
        }

        // Connects and logs in within timeout seconds, turns on the reports, reads them in the background and offers the lights.
        public bool Link(string host, int port, string username, string password, int timeout, bool testing)
        {
            onConsole?.Invoke($"SOLNOTECHomeWorks.Link({host}, {port})");
            this.testing = testing;
            var valid = login(host, port, username, password, timeout);
            if (valid != true)
            {
                Dispose();
                (valid == null ? onInvalidIP : onInvalidLogin)?.Invoke();
                return false;
            }
            // 0 means no timeout, so the background reader waits for reports indefinitely.
            client.ReceiveTimeout = 0;
            send("DLMON");
            // Copies of the fields let the thread keep reading its own stream even after a later
            // login or Dispose replaces them.
            var connection = client;
            var input = reader;
            new Thread(() => read(connection, input)) { IsBackground = true }.Start();
            offer();
            return true;
        }

        private void read(TcpClient connection, StreamReader input)
        {
            try
            {
                for (string line; (line = receive(input)) != null;) report(line);
                // Reports only while this connection is still current. After Dispose, client is
                // null, so a closed stream ends the loop silently.
                if (connection == client) onError?.Invoke("The processor closed the connection");
            }
            catch (Exception e)
            {
                if (connection == client) onException?.Invoke("SOLNOTECHomeWorks.read", e);
            }
        }

        private string receive(StreamReader input)
        {
            var line = input.ReadLine();
            if (testing) onConsole?.Invoke($"< {line}");
            return line;
        }

        internal void send(string line)
        {
            if (testing) onConsole?.Invoke($"> {line}");
            // After Dispose, writer is null and sends are dropped.
            writer?.WriteLine(line);
        }

        // DL, [address], level sets the level of the light at that address.
        private void report(string line)
        {
            // For example, "DL, [01:04:10:01:02], 75" splits into "DL", "[01:04:10:01:02]" and
            // "75", which sets that light to 75 and turns it on. The address must match exactly,
            // brackets included.
            var parts = line.Split(',', StringSplitOptions.TrimEntries);
            var light = parts.Length == 3 && parts[0] == "DL" ? lights.Find(l => l.Address == parts[1]) : null;
            if (light == null) return;
            // A level that is not a whole number throws here. read catches the exception and stops
            // reading.
            light.I = int.Parse(parts[2]);
            light.isOn = light.I > 0;
            light.isAvailable = true;
            onUpdate?.Invoke(light);
        }

        // Offers every light, one with no address always among them.
        internal void offer()
        {
            // TrueForAll is true on an empty list, so the first offer adds HomeWorksLight1. Once
            // that light has an address, the next offer adds HomeWorksLight2.
            if (lights.TrueForAll(l => l.Address != null)) lights.Add(new HomeWorksLight(this, $"HomeWorksLight{lights.Count + 1}"));
            // Iterates a copy, so the list can change while onAdd runs.
            foreach (var light in lights.ToArray()) onAdd?.Invoke(light);
            onEnd?.Invoke();
        }

        public void Dispose()
        {
            // The fields are cleared before Close, so the reading thread woken by the close
            // already sees that its connection is not current.
            var connection = client;
            client = null;
            writer = null;
            connection?.Close();
        }
    }
}
