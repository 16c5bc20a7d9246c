// Stand-in for SQL Server (not SQL Server): listens on 127.0.0.1 and speaks TDS 7.4 as far as
// System.Data.SqlClient needs it (PRELOGIN without encryption, LOGIN7, SQL batches, RPC to
// sp_executesql, transaction manager requests, errors) and hands every statement to SQLite.
// Any login is accepted: it is no sign-in service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string databasefile;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private Thread thread;
        private volatile bool stopped;

        /// <summary>
        /// Port 0 takes any free port. The scripts (the schema, then data) run in order when the
        /// database file is new.
        /// </summary>
        public TdsServer(int port, string databasefile, params string[] scripts)
        {
            this.databasefile = Path.GetFullPath(databasefile);
            TSqlFunctions.Register();
            bool isnew = !File.Exists(this.databasefile) || new FileInfo(this.databasefile).Length == 0;
            if (isnew)
            {
                using (SqliteConnection con = OpenDatabase())
                {
                    var session = new SqlSession(con);
                    foreach (string script in scripts)
                    {
                        foreach (string statement in SqlTranslator.SplitStatements(File.ReadAllText(script)))
                        {
                            session.ExecuteDirect(statement);
                        }
                    }
                }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        internal SqliteConnection OpenDatabase()
        {
            // every session keeps its own connection; WAL lets them read while one writes
            SqliteConnection con = new SqliteConnection("Data Source=" + databasefile + ";Version=3;Journal Mode=WAL");
            con.Open();
            using (SqliteCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = "PRAGMA busy_timeout=10000;";
                cmd.ExecuteNonQuery();
            }
            return con;
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Accept) { IsBackground = true, Name = "SqlServerStandIn" };
            thread.Start();
        }

        private void Accept()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (SqliteConnection con = OpenDatabase())
                {
                    new TdsConnection(client.GetStream(), new SqlSession(con)).Run();
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            lock (clients) clients.Remove(client);
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Close();
            }
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages and answers them.
    /// </summary>
    internal class TdsConnection
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        private readonly Stream stream;
        private readonly SqlSession session;
        private int packetsize = 4096;

        public TdsConnection(Stream stream, SqlSession session)
        {
            this.stream = stream;
            this.session = session;
        }

        public void Run()
        {
            while (true)
            {
                byte type;
                byte[] message = ReadMessage(out type);
                if (message == null) return;
                TdsWriter w = new TdsWriter();
                switch (type)
                {
                    case PreLogin:
                        WritePreLogin(w);
                        break;
                    case Login7:
                        WriteLogin(w, message);
                        break;
                    case SqlBatch:
                        session.ExecuteBatch(Encoding.Unicode.GetString(message, AllHeaders(message), message.Length - AllHeaders(message)), null, w, false);
                        break;
                    case Rpc:
                        DoRpc(message, w);
                        break;
                    case TransactionManager:
                        DoTransaction(message, w);
                        break;
                    case Attention:
                        // Each message is handled to the end before the next is read, so an
                        // attention cancels nothing here and only gets a DONE carrying the
                        // attention flag, whereas SQL Server stops the running batch.
                        w.Done(0x0020, 0, 0, TdsWriter.DoneToken);
                        break;
                    default:
                        session.WriteError(w, 50000, "Unsupported TDS message " + type);
                        w.Done(0x0002, 0, 0, TdsWriter.DoneToken);
                        break;
                }
                WriteMessage(w.ToArray());
            }
        }

        private static int AllHeaders(byte[] m)
        {
            return BitConverter.ToInt32(m, 0);
        }

        private byte[] ReadMessage(out byte type)
        {
            MemoryStream ms = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadFully(header, 8)) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFully(body, body.Length)) return null;
                ms.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return ms.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void WriteMessage(byte[] data)
        {
            int chunk = packetsize - 8;
            int offset = 0;
            byte packetid = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] packet = new byte[n + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)((n + 8) & 0xFF);
                packet[6] = packetid++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            }
            while (offset < data.Length);
            stream.Flush();
        }

        private static void WritePreLogin(TdsWriter w)
        {
            // options: VERSION (6 bytes), ENCRYPTION = not supported, INSTOPT, THREADID (empty), MARS = 0
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte((byte)i);
                w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte((byte)(values[i].Length >> 8)); w.Byte((byte)values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] v in values) w.Bytes(v);
        }

        private void WriteLogin(TdsWriter w, byte[] m)
        {
            int requested = BitConverter.ToInt32(m, 8);
            int dboffset = BitConverter.ToUInt16(m, 68), dblength = BitConverter.ToUInt16(m, 70);
            string database = dblength > 0 ? Encoding.Unicode.GetString(m, dboffset, dblength * 2) : "master";
            // The database name is only reported back in the ENVCHANGE: every session opens the
            // same SQLite file whatever name the client sends, where SQL Server would switch to
            // that database or refuse an unknown one.
            w.EnvChange(1, database, "master");
            w.Byte(0xE3); w.UShort(8); w.Byte(7); w.Byte(5); w.Bytes(TdsWriter.Collation); w.Byte(0);
            string prog = "SqlServerStandIn";
            w.Byte(0xAD); w.UShort((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
            w.Byte(1); w.Bytes(new byte[] { 0x74, 0, 0, 0x04 }); w.BVarChar(prog); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            if (requested >= 512 && requested <= 32767) packetsize = requested;
            w.EnvChange(4, packetsize.ToString(), "4096");
            w.Done(0, 0, 0, TdsWriter.DoneToken);
        }

        private void DoTransaction(byte[] m, TdsWriter w)
        {
            int request = BitConverter.ToUInt16(m, AllHeaders(m));
            try
            {
                switch (request)
                {
                    case 5:
                        // The isolation level and transaction name that a begin request carries
                        // are ignored here, unlike SQL Server.
                        session.Begin();
                        w.Byte(0xE3); w.UShort(1 + 1 + 8 + 1); w.Byte(8); w.Byte(8); w.Bytes(session.Descriptor); w.Byte(0);
                        break;
                    case 7:
                    case 8:
                        byte[] descriptor = session.Descriptor;
                        if (request == 7) session.Commit(); else session.Rollback();
                        w.Byte(0xE3); w.UShort(1 + 1 + 1 + 8); w.Byte((byte)(request == 7 ? 9 : 10)); w.Byte(0); w.Byte(8); w.Bytes(descriptor);
                        break;
                }
                w.Done(0, 0, 0, TdsWriter.DoneToken);
            }
            catch (SqliteException e)
            {
                session.WriteError(w, 50000, e.Message);
                w.Done(0x0002, 0, 0, TdsWriter.DoneToken);
            }
        }

        private void DoRpc(byte[] m, TdsWriter w)
        {
            TdsReader r = new TdsReader(m, AllHeaders(m));
            ushort namelength = r.UShort();
            string procname = namelength == 0xFFFF ? "#" + r.UShort() : r.Unicode(namelength);
            r.UShort(); // option flags
            string statement = null;
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            while (!r.End)
            {
                string name = r.Unicode(r.Byte());
                r.Byte(); // status
                object value = r.TypedValue();
                if (index == 0) statement = value as string;
                else if (index > 1) parameters[name] = value;
                index++;
            }
            // Every procedure other than sp_executesql, called by name or by its id 10, is
            // answered with error 2812, so other system procedures that SQL Server runs fail here.
            if (procname != "#10" && procname.ToLower() != "sp_executesql")
            {
                session.WriteError(w, 2812, "Could not find stored procedure '" + procname + "'.");
                w.Done(0x0002, 0, 0, TdsWriter.DoneProcToken);
                return;
            }
            session.ExecuteBatch(statement ?? "", parameters, w, true);
            // The return status is always 0 and no values come back for output parameters, unlike
            // SQL Server.
            w.Byte(0x79); w.Int(0);
            w.Done(0, 0, 0, TdsWriter.DoneProcToken);
        }
    }

    /// <summary>
    /// Builds a TDS response.
    /// </summary>
    internal class TdsWriter
    {
        public const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream ms = new MemoryStream();

        public byte[] ToArray() { return ms.ToArray(); }
        public void Byte(byte b) { ms.WriteByte(b); }
        public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
        public void UShort(ushort v) { Bytes(BitConverter.GetBytes(v)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void UInt(uint v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { UShort((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newvalue, string oldvalue)
        {
            Byte(0xE3);
            UShort((ushort)(1 + 1 + newvalue.Length * 2 + 1 + oldvalue.Length * 2));
            Byte(type);
            BVarChar(newvalue);
            BVarChar(oldvalue);
        }

        public void Done(ushort status, ushort curcmd, long rows, byte token)
        {
            Byte(token);
            UShort(status);
            UShort(curcmd);
            Long(rows);
        }

        public void Error(int number, string message)
        {
            string server = "SqlServerStandIn";
            Byte(0xAA);
            UShort((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            Int(number);
            Byte(1);
            Byte(16);
            UsVarChar(message);
            BVarChar(server);
            Byte(0);
            Int(1);
        }
    }

    /// <summary>
    /// Reads the parameters of an RPC request.
    /// </summary>
    internal class TdsReader
    {
        private readonly byte[] data;
        private int pos;

        public TdsReader(byte[] data, int pos)
        {
            this.data = data;
            this.pos = pos;
        }

        public bool End { get { return pos >= data.Length; } }
        public byte Byte() { return data[pos++]; }
        public ushort UShort() { ushort v = BitConverter.ToUInt16(data, pos); pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(data, pos); pos += 4; return v; }
        public byte[] Take(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(data, pos, b, 0, n); pos += n; return b; }
        public string Unicode(int chars) { string s = Encoding.Unicode.GetString(data, pos, chars * 2); pos += chars * 2; return s; }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(data, pos);
            pos += 8;
            if (total == ulong.MaxValue) return null;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0) break;
                ms.Write(data, pos, chunk);
                pos += chunk;
            }
            return ms.ToArray();
        }

        /// <summary>
        /// TYPE_INFO followed by the value; DBNull for NULL.
        /// </summary>
        public object TypedValue()
        {
            byte type = Byte();
            int len;
            byte[] b;
            switch (type)
            {
                case 0x26: // INTN
                    Byte();
                    len = Byte();
                    if (len == 0) return DBNull.Value;
                    return (long)BitConverter.ToInt32(Take(len), 0);
                case 0x68: // BITN
                    Byte();
                    len = Byte();
                    return len == 0 ? (object)DBNull.Value : (long)(Byte() != 0 ? 1 : 0);
                case 0x6F: // DATETIMN
                    Byte();
                    len = Byte();
                    if (len == 0) return DBNull.Value;
                    int days = Int();
                    uint ticks = (uint)Int();
                    return SqlValues.Canonical(new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0)));
                case 0x6C: // NUMERICN
                    Byte();
                    Byte();
                    int scale = Byte();
                    len = Byte();
                    if (len == 0) return DBNull.Value;
                    bool positive = Byte() == 1;
                    byte[] mag = Take(len - 1);
                    byte[] full = new byte[16];
                    Buffer.BlockCopy(mag, 0, full, 0, Math.Min(12, mag.Length));
                    decimal d = new decimal(BitConverter.ToInt32(full, 0), BitConverter.ToInt32(full, 4), BitConverter.ToInt32(full, 8), !positive, (byte)scale);
                    // The decimal is handed on as a double, so digits beyond a double's precision
                    // are lost, while SQL Server keeps numeric values exact.
                    return (double)d;
                case 0xE7: // NVARCHAR
                    int maxlen = UShort();
                    Take(5);
                    if (maxlen == 0xFFFF)
                    {
                        b = Plp();
                    }
                    else
                    {
                        len = UShort();
                        b = len == 0xFFFF ? null : Take(len);
                    }
                    if (b == null) return DBNull.Value;
                    return SqlValues.FromText(Encoding.Unicode.GetString(b));
                case 0x22: // IMAGE
                    Int();
                    len = Int();
                    if (len == -1) return DBNull.Value;
                    return Take(len);
                default:
                    // Only the six types above are read; any other parameter type, such as float
                    // or varbinary, throws here, where SQL Server accepts it.
                    throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
            }
        }
    }
}
