// Stand-in for SQL Server: listens on 127.0.0.1 (port 1433 unless given), speaks enough TDS for
// Mono's SqlClient, and runs every statement on one in-memory SQLite database (Mono.Data.Sqlite)
// that it creates at start from src/UEL.sql. Any login is accepted; there is no encryption.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    class Program
    {
        static SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        static byte[] collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static void Main(string[] args)
        {
            db.Open();
            new SqliteCommand(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "UEL.sql"), db).ExecuteNonQuery();
            TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client.GetStream())).Start();
            }
        }

        static void Serve(NetworkStream s)
        {
            try
            {
                int type;
                byte[] msg;
                while ((msg = Read(s, out type)) != null)
                {
                    BinaryWriter w = new BinaryWriter(new MemoryStream());
                    if (type == 0x12) Prelogin(w);
                    else if (type == 0x10) Login(w);
                    else if (type == 1) Run(w, Text(msg, Skip(msg), msg.Length - Skip(msg)), new Dictionary<string, string>());
                    else if (type == 3) Rpc(w, msg);
                    Write(s, ((MemoryStream)w.BaseStream).ToArray());
                }
            }
            catch (IOException)
            { }
            s.Close();
        }

        // One message: the payloads of its packets up to the one marked end of message.
        static byte[] Read(Stream s, out int type)
        {
            MemoryStream m = new MemoryStream();
            byte[] h = new byte[8];
            do
            {
                type = 0;
                if (!Fill(s, h)) return null;
                type = h[0];
                byte[] p = new byte[(h[2] << 8 | h[3]) - 8];
                if (!Fill(s, p)) return null;
                m.Write(p, 0, p.Length);
            }
            while ((h[1] & 1) == 0);
            return m.ToArray();
        }

        static bool Fill(Stream s, byte[] b)
        {
            int r;
            for (int n = 0; n < b.Length; n += r)
            {
                r = s.Read(b, n, b.Length - n);
                if (r == 0) return false;
            }
            return true;
        }

        // Sends a reply as tabular result packets of at most 4096 bytes.
        static void Write(Stream s, byte[] data)
        {
            int n = 0;
            byte id = 1;
            do
            {
                int len = Math.Min(4088, data.Length - n);
                bool last = n + len == data.Length;
                s.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, id++, 0 }, 0, 8);
                s.Write(data, n, len);
                n += len;
            }
            while (n < data.Length);
        }

        static int Skip(byte[] msg)
        {
            return BitConverter.ToInt32(msg, 0);
        }

        static string Text(byte[] msg, int at, int len)
        {
            return Encoding.Unicode.GetString(msg, at, len);
        }

        static void Chars(BinaryWriter w, string s)
        {
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        // A token with a 2-byte length before its body.
        static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            BinaryWriter b = new BinaryWriter(new MemoryStream());
            body(b);
            byte[] bytes = ((MemoryStream)b.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        static void Done(BinaryWriter w, int status, int curcmd, long count)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)curcmd);
            w.Write(count);
        }

        // VERSION, ENCRYPTION = not supported, INSTOPT, MARS off.
        static void Prelogin(BinaryWriter w)
        {
            w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 10, 50, 0, 0, 0, 0, 2, 0, 0 });
        }

        static void Login(BinaryWriter w)
        {
            Token(w, 0xE3, b => { b.Write((byte)1); b.Write((byte)3); Chars(b, "UEL"); b.Write((byte)0); });
            Token(w, 0xE3, b => { b.Write((byte)7); b.Write((byte)5); b.Write(collation); b.Write((byte)0); });
            Token(w, 0xAD, b => { b.Write(new byte[] { 1, 0x74, 0, 0, 4, 3 }); Chars(b, "UEL"); b.Write(new byte[] { 10, 50, 0, 0 }); });
            Done(w, 0, 0, 0);
        }

        // sp_executesql: the statement, its declarations, then each named NVARCHAR value.
        static void Rpc(BinaryWriter w, byte[] msg)
        {
            int p = Skip(msg);
            int namelen = BitConverter.ToUInt16(msg, p);
            // The procedure name or id is skipped unread, so every RPC request runs as
            // sp_executesql whatever procedure it names, while SQL Server runs the procedure
            // named.
            p += 2 + (namelen == 0xFFFF ? 2 : namelen * 2) + 2;
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            while (p < msg.Length)
            {
                int nl = msg[p];
                names.Add(Text(msg, p + 1, nl * 2));
                p += 1 + nl * 2 + 1 + 1 + 2 + 5;
                int len = BitConverter.ToUInt16(msg, p);
                p += 2;
                values.Add(len == 0xFFFF ? null : Text(msg, p, len));
                if (len != 0xFFFF) p += len;
            }
            Dictionary<string, string> pars = new Dictionary<string, string>();
            for (int i = 2; i < names.Count; i++) pars[names[i]] = values[i];
            Run(w, values[0], pars);
        }

        // Rows go back as NVARCHAR text; an SQLite error as ERROR, then DONE with the error bit.
        static void Run(BinaryWriter w, string sql, Dictionary<string, string> pars)
        {
            BinaryWriter o = new BinaryWriter(new MemoryStream());
            try
            {
                lock (db)
                {
                    // Statements are parsed by SQLite, not T-SQL, so syntax that only SQL Server
                    // accepts fails here as an error.
                    SqliteCommand cmd = new SqliteCommand(sql, db);
                    foreach (KeyValuePair<string, string> p in pars) cmd.Parameters.AddWithValue(p.Key, (object)p.Value ?? DBNull.Value);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        long rows = 0;
                        if (r.FieldCount > 0)
                        {
                            o.Write((byte)0x81);
                            o.Write((ushort)r.FieldCount);
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                // Every column gets the same fixed type description and collation
                                // whatever its SQLite type, whereas SQL Server describes each
                                // column by its real type.
                                o.Write(new byte[] { 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F });
                                o.Write(collation);
                                o.Write((byte)r.GetName(i).Length);
                                Chars(o, r.GetName(i));
                            }
                            for (; r.Read(); rows++)
                            {
                                o.Write((byte)0xD1);
                                for (int i = 0; i < r.FieldCount; i++)
                                {
                                    string v = r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture);
                                    o.Write((ushort)(v == null ? 0xFFFF : v.Length * 2));
                                    if (v != null) Chars(o, v);
                                }
                            }
                        }
                        else rows = r.RecordsAffected;
                        Done(o, 0x10, r.FieldCount > 0 ? 0xC1 : 0xC3, rows);
                    }
                }
                w.Write(((MemoryStream)o.BaseStream).ToArray());
            }
            catch (Exception ex)
            {
                // Every failure is reported with the same fixed error number and fields whatever
                // went wrong, unlike SQL Server, which sends the number and severity of the actual
                // error; only the message text varies.
                Token(w, 0xAA, b => { b.Write(50000); b.Write((byte)1); b.Write((byte)16); b.Write((ushort)ex.Message.Length); Chars(b, ex.Message); b.Write((short)0); b.Write(0); });
                Done(w, 2, 0, 0);
            }
        }
    }
}
