// Stand-in for Microsoft SQL Server, which can't be had here. It listens on loopback and speaks the
// part of SQL Server's wire protocol (TDS 7.x) that Mono's System.Data.SqlClient uses: prelogin
// without encryption, login, SQL batches, sp_executesql calls with NVARCHAR and INT values, and
// begin/commit/rollback. Each statement is run by SQLite, one database file per database named at
// login, in the folder given on the command line.
// Usage: SqlServer <port> <data folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

class Program
{
    static string sDataDir;

    static void Main(string[] args)
    {
        sDataDir = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(sDataDir);
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0] + ", data in " + sDataDir);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
        }
    }

    class Session
    {
        const int PacketSize = 4096;
        readonly Stream mStream;
        SqliteConnection mDb;

        public Session(Stream aStream) { mStream = aStream; }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: Send(4, PreloginReply()); break;
                        case 0x10: Send(4, Login(msg)); break;
                        case 0x01: Send(4, Execute(Encoding.Unicode.GetString(msg, SkipHeaders(msg), msg.Length - SkipHeaders(msg)), null)); break;
                        case 0x03: Send(4, Rpc(msg)); break;
                        case 0x0E: Send(4, Transaction(msg)); break;
                        case 0x06: Send(4, Done(0x20, 0)); break;
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            finally
            {
                mDb?.Dispose();
                mStream.Dispose();
            }
        }

        // Reads the packets of one message; null at the end of the stream.
        byte[] ReadMessage(out byte aType)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            aType = 0;
            while (true)
            {
                if (!ReadFull(header)) return null;
                aType = header[0];
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(data)) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 1) != 0) return body.ToArray();
            }
        }

        bool ReadFull(byte[] aBuffer)
        {
            for (int got = 0, n; got < aBuffer.Length; got += n)
                if ((n = mStream.Read(aBuffer, got, aBuffer.Length - got)) == 0) return false;
            return true;
        }

        void Send(byte aType, byte[] aData)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int len = Math.Min(PacketSize - 8, aData.Length - offset);
                byte[] packet = new byte[len + 8];
                packet[0] = aType;
                packet[1] = (byte)(offset + len == aData.Length ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                packet[6] = packetId++;
                Array.Copy(aData, offset, packet, 8, len);
                mStream.Write(packet, 0, packet.Length);
                offset += len;
            } while (offset < aData.Length);
        }

        static byte[] PreloginReply()
        {
            // options VERSION, ENCRYPTION (not supported), INSTOPT, MARS, each as token, offset, length
            return new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                16, 0, 0, 0, 0, 0, 2, 0, 0 };
        }

        byte[] Login(byte[] aMsg)
        {
            // Only the database name is read from the login message. The user and password are
            // never checked in this stub, unlike SQL Server, which refuses a wrong login, and a
            // database with no file gets a new empty SQLite file instead of a login error.
            int offset = BitConverter.ToUInt16(aMsg, 68), length = BitConverter.ToUInt16(aMsg, 70);
            string dbName = Encoding.Unicode.GetString(aMsg, offset, length * 2);
            if (dbName.Length < 1) dbName = "master";
            mDb = new SqliteConnection("Data Source=" + Path.Combine(sDataDir, Path.GetFileName(dbName) + ".db"));
            mDb.Open();

            TokenWriter w = new TokenWriter();
            w.EnvChange(1, BVarChar(dbName), BVarChar("master"));
            w.EnvChange(7, new byte[] { 5, 0x09, 0x04, 0xD0, 0x00, 0x34 }, new byte[] { 0 });
            w.EnvChange(4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            byte[] progName = BVarChar("SqlServerStandIn");
            w.Byte(0xAD);
            w.UShort(1 + 4 + progName.Length + 4);
            w.Byte(1);
            w.Bytes(new byte[] { 0x74, 0, 0, 4 });
            w.Bytes(progName);
            w.Bytes(new byte[] { 16, 0, 0, 0 });
            w.Bytes(Done(0, 0));
            return w.ToArray();
        }

        // Transaction manager request: begin, commit or rollback.
        byte[] Transaction(byte[] aMsg)
        {
            int request = BitConverter.ToUInt16(aMsg, SkipHeaders(aMsg));
            byte[] descriptor = { 8, 1, 0, 0, 0, 0, 0, 0, 0 };
            TokenWriter w = new TokenWriter();
            string sql = request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : request == 8 ? "ROLLBACK" : null;
            if (sql == null) return Error("Unsupported transaction request " + request);
            try
            {
                new SqliteCommand(sql, mDb).ExecuteNonQuery();
            }
            catch (SqliteException ex)
            {
                return Error(ex.Message);
            }
            if (request == 5) w.EnvChange(8, descriptor, new byte[] { 0 });
            else w.EnvChange((byte)(request == 7 ? 9 : 10), new byte[] { 0 }, descriptor);
            w.Bytes(Done(0, 0));
            return w.ToArray();
        }

        // An RPC call of sp_executesql: the statement, the declarations, then the values.
        byte[] Rpc(byte[] aMsg)
        {
            int pos = SkipHeaders(aMsg);
            // Any RPC other than sp_executesql gets an error here, while SQL Server runs any
            // stored procedure it has.
            if (BitConverter.ToUInt16(aMsg, pos) != 0xFFFF || BitConverter.ToUInt16(aMsg, pos + 2) != 10)
                return Error("Only sp_executesql is supported");
            pos += 6;
            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
            while (pos < aMsg.Length)
            {
                string name = Encoding.Unicode.GetString(aMsg, pos + 1, aMsg[pos] * 2);
                pos += 1 + aMsg[pos] * 2 + 1;
                object value;
                byte type = aMsg[pos];
                // Only NVARCHAR and integer parameters are read; any other parameter type gets an
                // error here, which SQL Server would accept.
                if (type == 0xE7)
                {
                    int len = BitConverter.ToUInt16(aMsg, pos + 8);
                    pos += 10;
                    value = len == 0xFFFF ? null : Encoding.Unicode.GetString(aMsg, pos, len);
                    pos += len == 0xFFFF ? 0 : len;
                }
                else if (type == 0x26)
                {
                    int len = aMsg[pos + 2];
                    pos += 3;
                    value = len == 0 ? null : len == 8 ? BitConverter.ToInt64(aMsg, pos) : len == 4 ?
                        BitConverter.ToInt32(aMsg, pos) : len == 2 ? BitConverter.ToInt16(aMsg, pos) : (object)aMsg[pos];
                    pos += len;
                }
                else return Error("Unsupported parameter type 0x" + type.ToString("X2"));
                values.Add(new KeyValuePair<string, object>(name, value));
            }
            return Execute((string)values[0].Value, values.GetRange(2, values.Count - 2));
        }

        byte[] Execute(string aSql, List<KeyValuePair<string, object>> aParams)
        {
            // The statement is run by SQLite, not as T-SQL, so syntax that SQLite lacks fails here
            // where SQL Server would run it.
            TokenWriter w = new TokenWriter();
            try
            {
                using SqliteCommand cmd = new SqliteCommand(aSql, mDb);
                foreach (KeyValuePair<string, object> p in aParams ?? new List<KeyValuePair<string, object>>())
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                using SqliteDataReader reader = cmd.ExecuteReader();
                long rows = 0;
                if (reader.FieldCount > 0)
                {
                    bool[] isInt = new bool[reader.FieldCount];
                    w.Byte(0x81);
                    w.UShort(reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Result columns are described only as 8-byte integers, when SQLite's type
                        // name contains INT, or otherwise as NVARCHAR. SQL Server describes each
                        // column by its declared type, so an INT column arrives from SQL Server as
                        // a 4-byte value but from this stub as a 64-bit one.
                        isInt[i] = reader.GetDataTypeName(i).ToUpperInvariant().Contains("INT");
                        w.Bytes(new byte[] { 0, 0, 0, 0, 9, 0 });
                        w.Bytes(isInt[i] ? new byte[] { 0x26, 8 } : new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        w.Bytes(BVarChar(reader.GetName(i)));
                    }
                    while (reader.Read())
                    {
                        rows++;
                        w.Byte(0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (isInt[i])
                            {
                                if (reader.IsDBNull(i)) w.Byte(0);
                                else { w.Byte(8); w.Bytes(BitConverter.GetBytes(reader.GetInt64(i))); }
                            }
                            else if (reader.IsDBNull(i)) w.UShort(0xFFFF);
                            else
                            {
                                byte[] text = Encoding.Unicode.GetBytes(reader.GetString(i));
                                w.UShort(text.Length);
                                w.Bytes(text);
                            }
                        }
                    }
                }
                else rows = Math.Max(0, reader.RecordsAffected);
                w.Bytes(Done(0x10, rows));
                return w.ToArray();
            }
            catch (SqliteException ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// Every error carries the same number, state and severity whatever went wrong, unlike SQL
        /// Server, which gives each kind of error its own number.
        /// </summary>
        static byte[] Error(string aMessage)
        {
            TokenWriter body = new TokenWriter();
            body.Bytes(BitConverter.GetBytes(50000));
            body.Byte(1);
            body.Byte(16);
            body.UShort(aMessage.Length);
            body.Bytes(Encoding.Unicode.GetBytes(aMessage));
            body.Bytes(BVarChar("SqlServerStandIn"));
            body.Byte(0);
            body.Bytes(BitConverter.GetBytes(1));
            byte[] bytes = body.ToArray();
            TokenWriter w = new TokenWriter();
            w.Byte(0xAA);
            w.UShort(bytes.Length);
            w.Bytes(bytes);
            w.Bytes(Done(0x02, 0));
            return w.ToArray();
        }

        static byte[] Done(int aStatus, long aRows)
        {
            TokenWriter w = new TokenWriter();
            w.Byte(0xFD);
            w.UShort(aStatus);
            w.UShort(0);
            w.Bytes(BitConverter.GetBytes(aRows));
            return w.ToArray();
        }

        // Skips ALL_HEADERS, which starts every batch, RPC and transaction request of TDS 7.2 and later.
        static int SkipHeaders(byte[] aMsg)
        {
            return BitConverter.ToInt32(aMsg, 0);
        }

        static byte[] BVarChar(string aText)
        {
            byte[] text = Encoding.Unicode.GetBytes(aText);
            byte[] result = new byte[text.Length + 1];
            result[0] = (byte)aText.Length;
            text.CopyTo(result, 1);
            return result;
        }
    }

    class TokenWriter
    {
        readonly MemoryStream mStream = new MemoryStream();
        public void Byte(int aValue) { mStream.WriteByte((byte)aValue); }
        public void UShort(int aValue) { Byte(aValue); Byte(aValue >> 8); }
        public void Bytes(byte[] aValue) { mStream.Write(aValue, 0, aValue.Length); }
        public byte[] ToArray() { return mStream.ToArray(); }

        public void EnvChange(byte aType, byte[] aNew, byte[] aOld)
        {
            Byte(0xE3);
            UShort(1 + aNew.Length + aOld.Length);
            Byte(aType);
            Bytes(aNew);
            Bytes(aOld);
        }
    }
}
