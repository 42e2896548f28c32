// Stand-in for Microsoft SQL Server, not SQL Server itself: the part of the TDS wire protocol that
// System.Data.SqlClient needs to log in and run one statement a batch, on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers PRELOGIN, LOGIN7 and SQLBatch messages; the statements run on a Database
    /// </summary>
    public class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        private readonly Database _database;
        private readonly TcpListener _listener;

        /// <summary>
        /// Loads the tables of dataFolder and listens on 127.0.0.1:port (0 takes a free port)
        /// </summary>
        public TdsServer(int port, String dataFolder)
        {
            _database = new Database(dataFolder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        if (type == 0x12)
                            Send(stream, PreLoginResponse());
                        else if (type == 0x10)
                            Send(stream, LoginResponse());
                        else if (type == 0x01)
                            Send(stream, BatchResponse(message));
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one marked end of message; null at the end of the stream
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                    return null;
                type = header[0];
                byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                stream.ReadExactly(payload);
                message.Write(payload);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        /// <summary>
        /// Sends a tabular result message in packets of at most PacketSize bytes
        /// </summary>
        private static void Send(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + length == message.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(message, offset, length);
                offset += length;
            }
            while (offset < message.Length);
        }

        /// <summary>
        /// Options VERSION, ENCRYPTION (not supported), INSTOPT and MARS (off), then their data
        /// </summary>
        private static byte[] PreLoginResponse()
        {
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            byte[] lengths = { 6, 1, 1, 1 };
            MemoryStream response = new MemoryStream();
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                response.Write(new byte[] { tokens[i], (byte)(offset >> 8), (byte)offset, 0, lengths[i] });
                offset += lengths[i];
            }
            response.WriteByte(0xFF);
            response.Write(new byte[] { 16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
            return response.ToArray();
        }

        private static byte[] LoginResponse()
        {
            MemoryStream response = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(response);
            byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            writer.Write((byte)0xAD);
            writer.Write((ushort)(10 + name.Length));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            writer.Write((byte)(name.Length / 2));
            writer.Write(name);
            writer.Write(new byte[] { 16, 0, 0, 0 });
            WriteDone(writer, 0x00, 0, 0);
            return response.ToArray();
        }

        /// <summary>
        /// Runs the batch's text (after ALL_HEADERS) and answers its result, its row count or its error
        /// </summary>
        private byte[] BatchResponse(byte[] message)
        {
            MemoryStream response = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(response);
            int headers = BitConverter.ToInt32(message, 0);
            StatementResult result;
            try
            {
                result = _database.Execute(Encoding.Unicode.GetString(message, headers, message.Length - headers));
            }
            catch (Exception e)
            {
                byte[] text = Encoding.Unicode.GetBytes(e.Message);
                writer.Write((byte)0xAA);
                writer.Write((ushort)(15 + text.Length));
                writer.Write(50000);
                writer.Write((byte)1);
                writer.Write((byte)16);
                writer.Write((ushort)(text.Length / 2));
                writer.Write(text);
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write(1);
                WriteDone(writer, 0x02, 0, 0);
                return response.ToArray();
            }

            if (result.ColumnType == 0)
            {
                WriteDone(writer, 0x10, 0xC5, result.Count);
                return response.ToArray();
            }

            // COLMETADATA: one nameless column, xml without schema or bit of length 1
            writer.Write((byte)0x81);
            writer.Write((ushort)1);
            writer.Write(0);
            writer.Write((ushort)1);
            writer.Write(result.ColumnType);
            writer.Write((byte)(result.ColumnType == StatementResult.Bit ? 1 : 0));
            writer.Write((byte)0);
            if (result.Value is bool)
            {
                writer.Write((byte)0xD1);
                writer.Write((byte)1);
                writer.Write((bool)result.Value);
            }
            else if (result.Value != null)
            {
                // PLP: total length, its one chunk, terminator; the text in UTF-16
                byte[] xml = Encoding.Unicode.GetBytes((String)result.Value);
                writer.Write((byte)0xD1);
                writer.Write((ulong)xml.Length);
                if (xml.Length > 0)
                {
                    writer.Write(xml.Length);
                    writer.Write(xml);
                }
                writer.Write(0);
            }
            WriteDone(writer, 0x10, 0xC1, result.Value == null ? 0 : 1);
            return response.ToArray();
        }

        private static void WriteDone(BinaryWriter writer, ushort status, ushort command, long count)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write(command);
            writer.Write(count);
        }
    }
}
