// Stand-in for SQL Server, which can't run here: speaks enough TDS 7.4 on 127.0.0.1 for SqlClient
// (PRELOGIN without encryption, LOGIN7, SQL batches, RPC with parameters, result sets, DONE and
// ERROR) and hands the SQL to SQLite in memory through SqlBridge.
// Start: dotnet run --project stubs/SqlServer -- PORT [FILE.sql ...]  (files split on GO lines)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SqlBridge db = new SqlBridge();
            int affected;
            for (int f = 1; f < args.Length; f++)
            {
                foreach (string batch in Regex.Split(File.ReadAllText(args[f]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length > 0)
                        db.Execute(batch, null, out affected);
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                // All connections share one SqlBridge and so one SQLite connection, so temp tables
                // and session settings are shared by every client, unlike SQL Server, where each
                // session keeps its own.
                Thread t = new Thread(() => new TdsSession(client, db).Run());
                t.IsBackground = true;
                t.Start();
            }
        }
    }

    /// <summary>One client connection: reads TDS messages and answers them.</summary>
    public class TdsSession
    {
        private const byte Batch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login = 0x10, PreLogin = 0x12;
        private const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly SqlBridge _db;
        private int _packetSize = 4096;

        public TdsSession(TcpClient client, SqlBridge db)
        {
            _client = client;
            _stream = client.GetStream();
            _db = db;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] data;
                while (ReadMessage(out type, out data))
                {
                    if (type == PreLogin)
                        // VERSION 12.0, ENCRYPTION not supported, INSTOPT 0, THREADID none, MARS off.
                        Send(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                            12, 0, 0, 0, 0, 0, 2, 0, 0 });
                    else if (type == Login)
                        Send(LoginReply(data));
                    else if (type == Batch)
                        Send(Answer(Encoding.Unicode.GetString(data, HeadersLength(data), data.Length - HeadersLength(data)), null, false));
                    else if (type == Rpc)
                        Send(RpcAnswer(data));
                    else if (type == Attention)
                        Send(Done(DoneToken, 0x20, 0, 0));
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                _client.Close();
            }
        }

        private bool ReadMessage(out byte type, out byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header, 8))
                {
                    data = null;
                    return false;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body, body.Length))
                    throw new IOException("connection closed");
                ms.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            data = ms.ToArray();
            return true;
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] payload)
        {
            int max = _packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int len = Math.Min(max, payload.Length - offset);
                bool last = offset + len >= payload.Length;
                byte[] packet = new byte[len + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                packet[6] = id++;
                Buffer.BlockCopy(payload, offset, packet, 8, len);
                _stream.Write(packet, 0, packet.Length);
                offset += len;
            } while (offset < payload.Length);
        }

        private static int HeadersLength(byte[] data)
        {
            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// Any user name and password is accepted without a check, unlike SQL Server, which rejects
        /// a login it cannot authenticate.
        /// </summary>
        private byte[] LoginReply(byte[] data)
        {
            _packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(data, 8)));
            string database = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), 2 * BitConverter.ToUInt16(data, 70));
            TdsWriter w = new TdsWriter();
            w.EnvChange(1, database.Length > 0 ? database : "master", "master");
            w.U8(0xE3).U16(3 + Collation.Length).U8(7).U8((byte)Collation.Length).Bytes(Collation).U8(0);
            w.EnvChange(4, _packetSize.ToString(), "4096");
            string program = "SQL Server stand-in";
            w.U8(0xAD).U16(1 + 4 + 1 + 2 * program.Length + 4).U8(1).Bytes(new byte[] { 0x74, 0, 0, 4 }).BVarChar(program).Bytes(new byte[] { 12, 0, 0, 0 });
            w.Bytes(Done(DoneToken, 0, 0, 0));
            return w.ToArray();
        }

        /// <summary>
        /// Only one RPC per message is read and any RPCs batched after it are ignored, only id 10
        /// (sp_executesql) is served by id, and parameter status flags are skipped so output
        /// parameters never come back, unlike SQL Server.
        /// </summary>
        private byte[] RpcAnswer(byte[] data)
        {
            TdsReader r = new TdsReader(data, HeadersLength(data));
            int nameLength = r.U16();
            string name = null;
            if (nameLength == 0xFFFF)
            {
                if (r.U16() != 10)
                    return Error("only sp_executesql is served by id", true);
            }
            else
            {
                name = r.UnicodeString(nameLength);
            }
            r.U16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (!r.AtEnd && r.Peek != 0x80 && r.Peek != 0xFF)
            {
                string pname = r.UnicodeString(r.U8());
                r.U8();
                parameters.Add(new KeyValuePair<string, object>(pname, r.Value()));
            }
            if (name != null)
                return Answer(name, parameters, true);
            string text = parameters[0].Value.ToString();
            parameters.RemoveRange(0, Math.Min(2, parameters.Count));
            return Answer(text, parameters, true);
        }

        /// <summary>Runs SQL and writes its result sets, then the final DONE (or DONEPROC).</summary>
        private byte[] Answer(string sql, List<KeyValuePair<string, object>> parameters, bool rpc)
        {
            List<ResultSet> sets;
            int affected;
            try
            {
                sets = _db.Execute(sql, parameters, out affected);
            }
            catch (Exception ex)
            {
                return Error(ex.Message, rpc);
            }
            TdsWriter w = new TdsWriter();
            foreach (ResultSet rs in sets)
            {
                w.Columns(rs, Collation);
                foreach (object[] row in rs.Rows)
                    w.Row(rs, row);
                w.Bytes(Done(rpc ? DoneInProc : DoneToken, 0x11, 0xC1, rs.Rows.Count));
            }
            // The return status sent is always 0 whatever the procedure body does, unlike SQL
            // Server, which sends the procedure's RETURN value.
            if (rpc)
                w.U8(0x79).U32(0);
            w.Bytes(Done(rpc ? DoneProc : DoneToken, affected > 0 ? 0x10 : 0, 0, Math.Max(affected, 0)));
            return w.ToArray();
        }

        private static byte[] Error(string message, bool rpc)
        {
            TdsWriter w = new TdsWriter();
            string server = "stand-in";
            w.U8(0xAA).U16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4)
                .U32(50000).U8(1).U8(16).U16(message.Length).Unicode(message).BVarChar(server).BVarChar("").U32(1);
            w.Bytes(Done(rpc ? DoneProc : DoneToken, 0x02, 0, 0));
            return w.ToArray();
        }

        private static byte[] Done(byte token, int status, int command, long count)
        {
            return new TdsWriter().U8(token).U16(status).U16(command).U64(count).ToArray();
        }
    }

    /// <summary>Reads the parameters of an RPC request.</summary>
    public class TdsReader
    {
        private readonly byte[] _data;
        private int _pos;

        public TdsReader(byte[] data, int pos)
        {
            _data = data;
            _pos = pos;
        }

        public bool AtEnd { get { return _pos >= _data.Length; } }
        public byte Peek { get { return _data[_pos]; } }
        public byte U8() { return _data[_pos++]; }
        public int U16() { _pos += 2; return BitConverter.ToUInt16(_data, _pos - 2); }

        public byte[] Bytes(int n)
        {
            byte[] b = new byte[n];
            Buffer.BlockCopy(_data, _pos, b, 0, n);
            _pos += n;
            return b;
        }

        public string UnicodeString(int chars)
        {
            return Encoding.Unicode.GetString(Bytes(2 * chars));
        }

        /// <summary>Reads a TYPE_INFO and the value that follows it.</summary>
        public object Value()
        {
            byte type = U8();
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                    {
                        U8();
                        int len = U8();
                        if (len == 0) return DBNull.Value;
                        byte[] b = Bytes(len);
                        if (type == 0x68) return b[0] != 0;
                        if (type == 0x24) return new Guid(b);
                        if (type == 0x6D) return len == 4 ? (double)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        if (type == 0x6F)
                            return len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                        if (type == 0x6E) return len == 4 ? BitConverter.ToInt32(b, 0) / 10000m
                                : (((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                        return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                    }
                case 0x6A: case 0x6C:
                    {
                        U8(); U8();
                        byte scale = U8();
                        int len = U8();
                        if (len == 0) return DBNull.Value;
                        byte sign = U8();
                        byte[] b = new byte[16];
                        Buffer.BlockCopy(Bytes(len - 1), 0, b, 0, len - 1);
                        return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), sign == 0, scale);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int max = U16();
                        if (type != 0xA5 && type != 0xAD) Bytes(5);
                        byte[] b = max == 0xFFFF ? Plp() : Sized();
                        if (b == null) return DBNull.Value;
                        if (type == 0xA5 || type == 0xAD) return b;
                        return (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(b);
                    }
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not served");
            }
        }

        private byte[] Sized()
        {
            int len = U16();
            return len == 0xFFFF ? null : Bytes(len);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
            if (total == ulong.MaxValue) return null;
            MemoryStream ms = new MemoryStream();
            for (int chunk = BitConverter.ToInt32(Bytes(4), 0); chunk > 0; chunk = BitConverter.ToInt32(Bytes(4), 0))
                ms.Write(Bytes(chunk), 0, chunk);
            return ms.ToArray();
        }
    }

    /// <summary>Builds TDS tokens in little-endian order.</summary>
    public class TdsWriter
    {
        private readonly MemoryStream _ms = new MemoryStream();

        public TdsWriter U8(int v) { _ms.WriteByte((byte)v); return this; }
        public TdsWriter U16(int v) { return Bytes(BitConverter.GetBytes((ushort)v)); }
        public TdsWriter U32(int v) { return Bytes(BitConverter.GetBytes(v)); }
        public TdsWriter U64(long v) { return Bytes(BitConverter.GetBytes(v)); }
        public TdsWriter Bytes(byte[] b) { _ms.Write(b, 0, b.Length); return this; }
        public TdsWriter Unicode(string s) { return Bytes(Encoding.Unicode.GetBytes(s)); }
        public TdsWriter BVarChar(string s) { return U8(s.Length).Unicode(s); }
        public byte[] ToArray() { return _ms.ToArray(); }

        public void EnvChange(int type, string value, string old)
        {
            U8(0xE3).U16(3 + 2 * (value.Length + old.Length)).U8(type).BVarChar(value).BVarChar(old);
        }

        public void Columns(ResultSet rs, byte[] collation)
        {
            U8(0x81).U16(rs.Names.Length);
            for (int i = 0; i < rs.Names.Length; i++)
            {
                U32(0).U16(0x01);
                switch (rs.Kinds[i])
                {
                    // Columns go out as only five types (int, bigint, float, datetime,
                    // nvarchar(4000)), so decimal, money, bit and binary values come back as
                    // float, integer or text, unlike SQL Server, which sends each column's
                    // declared type.
                    case 'i': U8(0x26).U8(4); break;
                    case 'b': U8(0x26).U8(8); break;
                    case 'f': U8(0x6D).U8(8); break;
                    case 'd': U8(0x6F).U8(8); break;
                    default: U8(0xE7).U16(8000).Bytes(collation); break;
                }
                BVarChar(rs.Names[i]);
            }
        }

        public void Row(ResultSet rs, object[] row)
        {
            U8(0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                object v = row[i];
                char kind = rs.Kinds[i];
                if (v is DBNull)
                {
                    if (kind == 's') U16(0xFFFF); else U8(0);
                }
                else if (kind == 'i') U8(4).U32(Convert.ToInt32(v));
                else if (kind == 'b') U8(8).U64(Convert.ToInt64(v));
                else if (kind == 'f') U8(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                else if (kind == 'd')
                {
                    DateTime d = v is string ? DateTime.Parse((string)v, System.Globalization.CultureInfo.InvariantCulture) : Convert.ToDateTime(v);
                    TimeSpan since = d - new DateTime(1900, 1, 1);
                    long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                    U8(8).U32(since.Days + (ticks >= 25920000 ? 1 : 0)).U32((int)(ticks % 25920000));
                }
                else
                {
                    string s = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                    // Text longer than 4000 characters is cut to 4000, unlike SQL Server, which
                    // returns nvarchar(max) values in full.
                    s = s.Length > 4000 ? s.Substring(0, 4000) : s;
                    U16(2 * s.Length).Unicode(s);
                }
            }
        }
    }
}
