/*
 * Starts the real server as a child process on a free loopback port and gives tests two ways to
 * observe it. Wire is a raw socket client that sends and reads BinaryFormatter objects, and
 * WaitConsole searches the server's captured console lines. Wait.Until is the shared polling loop
 * with a 30-second limit, used both for console checks and for the window pumps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The real Server.exe under mono on a free loopback port; Dispose stops it.
    /// </summary>
    class ServerProcess : IDisposable
    {
        public readonly int Port;
        readonly Process process;
        readonly List<string> console = new List<string>();

        public ServerProcess()
        {
            // Binding to port 0 lets the OS pick a free port, which is read back and then released
            // for the server to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.exe");
            process = Process.Start(new ProcessStartInfo(exe, Port.ToString())
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // A background thread copies every stdout line into console under a lock, so
            // WaitConsole can search while the server keeps writing, and this thread does not keep
            // the test process alive.
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    lock (console) console.Add(line);
            }) { IsBackground = true }.Start();
            // The constructor returns only after the server reports that it is waiting for
            // clients, so tests can connect right away.
            WaitConsole("Waiting for client...");
        }

        /// <summary>
        /// Waits until the server's console holds a line that contains text.
        /// </summary>
        public void WaitConsole(string text)
        {
            // Every line captured so far is searched, not only new ones, so a message printed
            // before the call still counts.
            Wait.Until(() => { lock (console) return console.Exists(l => l.Contains(text)); });
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A client that speaks the server's protocol with the Shared classes.
    /// </summary>
    class Wire : IDisposable
    {
        readonly TcpClient tcp;
        readonly NetworkStream ns;
        readonly BinaryFormatter bf = new BinaryFormatter();

        public Wire(ServerProcess server)
        {
            tcp = new TcpClient("127.0.0.1", server.Port);
            ns = tcp.GetStream();
            // Any read that gets nothing for 10 s throws, so Next and ListIs fail instead of
            // blocking forever.
            ns.ReadTimeout = 10000;
        }

        public void Send(object o)
        {
            bf.Serialize(ns, o);
        }

        public object Read()
        {
            return bf.Deserialize(ns);
        }

        /// <summary>
        /// Reads past whatever comes first until an object of type T arrives.
        /// </summary>
        public T Next<T>()
        {
            // Skipped objects are lost, so a test that needs an earlier message must read it
            // first.
            while (true)
            {
                object o = Read();
                if (o is T)
                    return (T)o;
            }
        }

        /// <summary>
        /// True once the server has closed this connection.
        /// </summary>
        public bool Closed()
        {
            DateTime start = DateTime.Now;
            try
            {
                while (true)
                    Read();
            }
            catch (Exception)
            {
                // A timeout and a closed stream both end in an exception, and only one that comes
                // sooner than the read timeout counts as closed. For example, a close after 50 ms
                // returns true, but 10 s of silence returns false. Objects that arrive before the
                // close are read and dropped.
                return DateTime.Now - start < TimeSpan.FromMilliseconds(ns.ReadTimeout);
            }
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }

    static class Wait
    {
        public static void Until(Func<bool> condition, Action step = null)
        {
            // The condition is checked before the deadline, so a success that arrives late still
            // passes. A false check after 30 s fails the test.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                if (step != null)
                    step();
                else
                    Thread.Sleep(10);
            }
        }
    }
}
