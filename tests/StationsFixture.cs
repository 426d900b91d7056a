using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MDSharp.Tests
{
    /// <summary>
    /// The three stations joined as MDSharpApp.AppStartup joins them (one interceptor collection,
    /// one threat collection and one log), started once, with one client on each port acting as
    /// the control station. Each station serves a single connection per Start.
    /// </summary>
    public class StationsFixture : IDisposable
    {
        public readonly InterceptorCollection Interceptors = new InterceptorCollection();
        public readonly ThreatCollection Threats = new ThreatCollection();
        public readonly StringBuilder Log = new StringBuilder();

        public readonly SafetySystem Safety;
        public readonly ControlSystem Control;
        public readonly TrackingSystem Tracking;

        public readonly Socket SafetyClient;
        public readonly Socket ControlClient;
        public readonly Socket TrackingClient;

        public StationsFixture()
        {
            // Each station's receive loop holds a pool thread; the one-second routines need more.
            ThreadPool.SetMinThreads(16, 16);

            Safety = new SafetySystem(Interceptors, Threats, Log);
            Control = new ControlSystem(Interceptors, Threats, Log);
            Tracking = new TrackingSystem(Interceptors, Threats, Log);

            Safety.Start();
            Control.Start();
            Tracking.Start();

            SafetyClient = Connect(27015);
            ControlClient = Connect(27016);
            TrackingClient = Connect(27017);
        }

        private static Socket Connect(int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect("127.0.0.1", port);
            socket.ReceiveTimeout = 5000;
            return socket;
        }

        public void Dispose()
        {
            SafetyClient.Close();
            ControlClient.Close();
            TrackingClient.Close();

            Safety.Stop();
            Control.Stop();
            Tracking.Stop();
        }
    }

    [CollectionDefinition("Stations")]
    public class StationsCollection : ICollectionFixture<StationsFixture>
    {
    }

    public class Reply
    {
        public int Command;
        public string Name;
        public int Result;
        public byte[] Payload;

        public string Text
        {
            get { return Encoding.UTF8.GetString(Payload); }
        }
    }

    /// <summary>
    /// Request: command byte, 2 name bytes, 2-byte big-endian length, payload.
    /// Reply: command byte, 2 name bytes, signed result byte, 2-byte big-endian length, payload.
    /// </summary>
    public static class Frames
    {
        public static byte[] Build(int command, string name, byte[] payload)
        {
            byte[] frame = new byte[5 + payload.Length];
            frame[0] = (byte)command;
            Encoding.UTF8.GetBytes(name, 0, 2, frame, 1);
            frame[3] = (byte)(payload.Length >> 8);
            frame[4] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 5, payload.Length);
            return frame;
        }

        public static Reply Request(Socket socket, int command, string name, byte[] payload = null)
        {
            socket.Send(Build(command, name, payload ?? new byte[0]));
            return Read(socket);
        }

        public static Reply Read(Socket socket)
        {
            byte[] header = ReadExactly(socket, 6);
            return new Reply
            {
                Command = header[0],
                Name = Encoding.UTF8.GetString(header, 1, 2),
                Result = (sbyte)header[3],
                Payload = ReadExactly(socket, (header[4] << 8) | header[5])
            };
        }

        private static byte[] ReadExactly(Socket socket, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = socket.Receive(buffer, read, count - read, SocketFlags.None);
                if (n == 0)
                    throw new InvalidOperationException("connection closed");
                read += n;
            }
            return buffer;
        }

        public static byte[] Ints(params int[] values)
        {
            byte[] bytes = new byte[4 * values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                bytes[4 * i] = (byte)(values[i] >> 24);
                bytes[4 * i + 1] = (byte)(values[i] >> 16);
                bytes[4 * i + 2] = (byte)(values[i] >> 8);
                bytes[4 * i + 3] = (byte)values[i];
            }
            return bytes;
        }

        /// <summary>
        /// True once nothing more has arrived after the reply that was read.
        /// </summary>
        public static bool NothingMore(Socket socket)
        {
            Thread.Sleep(300);
            return socket.Available == 0;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
