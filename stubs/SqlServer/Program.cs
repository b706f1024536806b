// Stand-in for SQL Server, which cannot be had here. A small TDS 7.4 server on 127.0.0.1 that answers the managed
// SqlClient: PRELOGIN without encryption, LOGIN7 for any user, SQL batches and RPC calls of stored procedures. The
// database is SQLite in memory, built at every start from schema.sql: "CREATE TYPE name AS TABLE (...)" records a
// table type in sys.table_types and sys.columns, "CREATE PROCEDURE name AS" keeps the SQLite statements after AS as
// that procedure's body, every other batch runs once. A call runs the body with its parameters bound by name, its
// table-valued parameters as temp tables, and a result set of one column named like an output parameter
// ("SELECT ... AS [@iResult]") gives that parameter's value.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace CaltaRio.Stubs.SqlServer
{
    /// <summary>TYPE_INFO of a parameter or TVP column; Columns is set for a table-valued parameter.</summary>
    class TypeInfo
    {
        public byte bType;
        public int iLen;
        public byte bScale;
        public string sTypeName;
        public List<TypeInfo> Columns;
    }

    class Param
    {
        public string sName;
        public bool bOutput;
        public bool bDefault;
        public TypeInfo Type;
        public object Value;
    }

    class ResultSet
    {
        public List<string> Names = new List<string>();
        public List<char> Kinds = new List<char>();   // 'i' bigint, 'f' float, 's' nvarchar(max)
        public List<object[]> Rows = new List<object[]>();
    }

    static class Program
    {
        const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        const ushort DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General_CI_AS, code page 1252
        static readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, List<string>> TableTypes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 1433;
            db.Open();
            // These catalog tables hold only the name, id and column-number columns that
            // LoadSchema fills, unlike SQL Server's sys.table_types and sys.columns views, which
            // carry many more columns.
            Run("ATTACH DATABASE ':memory:' AS sys; CREATE TABLE sys.table_types (name TEXT, type_table_object_id INTEGER);"
                + " CREATE TABLE sys.columns (object_id INTEGER, name TEXT, column_id INTEGER);");
            LoadSchema(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            var listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + iPort);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        #region Schema
        static void Run(string sSql, params (string, object)[] values)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = sSql;
            foreach (var (sName, value) in values)
                cmd.Parameters.AddWithValue(sName, value);
            cmd.ExecuteNonQuery();
        }

        static void LoadSchema(string sSchema)
        {
            const string sLead = @"^(?:\s|--[^\n]*\n)*CREATE\s+";
            const string sName = @"(?:\[?dbo\]?\.)?\[?(\w+)\]?\s+AS\s+";
            foreach (string sBatch in Regex.Split(sSchema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                var type = Regex.Match(sBatch, sLead + "TYPE\\s+" + sName + @"TABLE\s*\((.*)\)\s*;?\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                var proc = Regex.Match(sBatch, sLead + "PROC(?:EDURE)?\\s+" + sName + "(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (type.Success)
                {
                    var columns = Regex.Split(type.Groups[2].Value, @",(?![^(]*\))").Select(c => c.Trim().Split(' ', '\t', '\n')[0].Trim('[', ']')).ToList();
                    int iId = TableTypes.Count + 1;
                    TableTypes[type.Groups[1].Value] = columns;
                    Run("INSERT INTO sys.table_types (name, type_table_object_id) VALUES (@name, @id)", ("@name", type.Groups[1].Value), ("@id", iId));
                    for (int i = 0; i < columns.Count; i++)
                        Run("INSERT INTO sys.columns (object_id, name, column_id) VALUES (@id, @name, @col)", ("@id", iId), ("@name", columns[i]), ("@col", i + 1));
                }
                else if (proc.Success)
                    Procedures[proc.Groups[1].Value] = proc.Groups[2].Value;
                else if (sBatch.Trim().Length > 0)
                    Run(sBatch);
            }
        }
        #endregion

        #region Packets
        static byte[] ReadMessage(Stream stream, out byte bType)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            bType = 0;
            do
            {
                if (!ReadFull(stream, header))
                    return null;
                bType = header[0];
                var data = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                if (!ReadFull(stream, data))
                    return null;
                message.Write(data);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFull(Stream stream, byte[] buffer)
        {
            for (int iRead = 0, n; iRead < buffer.Length; iRead += n)
                if ((n = stream.Read(buffer, iRead, buffer.Length - iRead)) == 0)
                    return false;
            return true;
        }

        static void Send(Stream stream, byte[] payload, int iPacketSize)
        {
            byte bPacket = 1;
            for (int iOffset = 0; iOffset < payload.Length || iOffset == 0; iOffset += iPacketSize - 8)
            {
                int n = Math.Min(iPacketSize - 8, payload.Length - iOffset);
                var packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(iOffset + n >= payload.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = bPacket++;
                Array.Copy(payload, iOffset, packet, 8, n);
                stream.Write(packet);
                if (n == 0)
                    break;
            }
        }
        #endregion

        static void Serve(TcpClient client)
        {
            int iPacketSize = 4096;
            try
            {
                using var stream = client.GetStream();
                while (true)
                {
                    byte[] message = ReadMessage(stream, out byte bType);
                    if (message == null)
                        return;
                    var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    switch (bType)
                    {
                        case 0x12:   // PRELOGIN: version, then encryption not supported, no instance, no thread id, no MARS
                            reply.Write(new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                                16, 0, 0x03, 0xE8, 0, 0, 0x02, 0x00, 0x00 });
                            break;
                        case 0x10:   // LOGIN7: any user; the packet size that the client asks for
                            iPacketSize = Math.Clamp(BinaryPrimitives.ReadInt32LittleEndian(message.AsSpan(8)), 512, 32767);
                            WriteLogin(reply, iPacketSize);
                            break;
                        case 0x01:   // SQL batch after ALL_HEADERS
                            int iHeaders = BinaryPrimitives.ReadInt32LittleEndian(message);
                            WriteResults(reply, Execute(Encoding.Unicode.GetString(message, iHeaders, message.Length - iHeaders), new List<Param>()), null, DONE);
                            break;
                        case 0x03:   // RPC
                            WriteRpc(reply, message);
                            break;
                        case 0x06:   // attention
                            WriteDone(reply, DONE, DONE_ATTN, 0, 0);
                            break;
                        default:
                            // Any other packet type closes the connection, including the
                            // transaction manager request (type 0x0E) that SqlClient sends for
                            // BeginTransaction, which SQL Server answers.
                            return;
                    }
                    Send(stream, ((MemoryStream)reply.BaseStream).ToArray(), iPacketSize);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        #region Reading TYPE_INFO and values
        static string ReadBVarChar(BinaryReader r)
        {
            return Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
        }

        static readonly Dictionary<byte, int> FixedLengths = new Dictionary<byte, int>
        {
            [0x30] = 1, [0x32] = 1, [0x34] = 2, [0x38] = 4, [0x7F] = 8, [0x3B] = 4, [0x3E] = 8, [0x3D] = 8, [0x3A] = 4, [0x28] = -1
        };

        static TypeInfo ReadType(BinaryReader r)
        {
            var t = new TypeInfo { bType = r.ReadByte() };
            switch (t.bType)
            {
                case 0x26: case 0x6D: case 0x68: case 0x6F: case 0x6E: case 0x24:   // INTN FLTN BITN DATETIMN MONEYN GUID
                    t.iLen = r.ReadByte();
                    break;
                case 0x6A: case 0x6C:   // DECIMALN NUMERICN: length, precision, scale
                    t.iLen = r.ReadByte();
                    r.ReadByte();
                    t.bScale = r.ReadByte();
                    break;
                case 0x29: case 0x2A: case 0x2B:   // TIME DATETIME2 DATETIMEOFFSET
                    t.bScale = r.ReadByte();
                    break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF:   // VARCHAR CHAR NVARCHAR NCHAR, then the collation
                    t.iLen = r.ReadUInt16();
                    r.ReadBytes(5);
                    break;
                case 0xA5: case 0xAD:   // VARBINARY BINARY
                    t.iLen = r.ReadUInt16();
                    break;
                case 0xF3:   // table-valued: database, schema, type name, columns, optional ordering, end
                    ReadBVarChar(r);
                    ReadBVarChar(r);
                    t.sTypeName = ReadBVarChar(r);
                    t.Columns = new List<TypeInfo>();
                    int iCount = r.ReadUInt16();
                    for (int i = 0; iCount != 0xFFFF && i < iCount; i++)
                    {
                        r.ReadBytes(6);
                        t.Columns.Add(ReadType(r));
                        ReadBVarChar(r);
                    }
                    for (byte bToken; (bToken = r.ReadByte()) != 0;)
                        r.ReadBytes(r.ReadUInt16() * (bToken == 0x10 ? 3 : 2));
                    break;
                default:
                    if (!FixedLengths.TryGetValue(t.bType, out t.iLen))
                        throw new NotSupportedException("TDS type 0x" + t.bType.ToString("X2"));
                    break;
            }
            return t;
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            var data = new MemoryStream();
            for (uint n; (n = r.ReadUInt32()) != 0;)
                data.Write(r.ReadBytes((int)n));
            return data.ToArray();
        }

        static object ReadValue(BinaryReader r, TypeInfo t)
        {
            if (t.Columns != null)
            {
                var rows = new List<object[]>();
                while (r.ReadByte() == 0x01)
                    rows.Add(t.Columns.Select(c => ReadValue(r, c)).ToArray());
                return rows;
            }
            byte[] data;
            if (t.iLen > 0 && FixedLengths.ContainsKey(t.bType))
                data = r.ReadBytes(t.iLen);
            else if (t.bType >= 0xA5 && t.iLen == 0xFFFF)
                data = ReadPlp(r);
            else if (t.bType >= 0xA5)
            {
                int n = r.ReadUInt16();
                data = n == 0xFFFF ? null : r.ReadBytes(n);
            }
            else
            {
                int n = r.ReadByte();
                data = n == 0 ? null : r.ReadBytes(n);
            }
            return data == null ? DBNull.Value : Decode(t, data);
        }

        static object Decode(TypeInfo t, byte[] data)
        {
            var span = data.AsSpan();
            switch (t.bType)
            {
                case 0xE7: case 0xEF:
                    return Encoding.Unicode.GetString(data);
                case 0xA7: case 0xAF:
                    return Encoding.Latin1.GetString(data);
                case 0xA5: case 0xAD:
                    return data;
                case 0x24:
                    return new Guid(data).ToString();
                case 0x3B: case 0x3E: case 0x6D:
                    return data.Length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(span) : BinaryPrimitives.ReadDoubleLittleEndian(span);
                case 0x6A: case 0x6C:
                    var digits = new byte[16];
                    data.AsSpan(1).CopyTo(digits);
                    // Decimal and numeric parameters reach SQLite as double, so digits beyond
                    // double precision are lost, whereas SQL Server keeps them exact.
                    double fValue = (double)new decimal(BitConverter.ToInt32(digits, 0), BitConverter.ToInt32(digits, 4), BitConverter.ToInt32(digits, 8), data[0] == 0, t.bScale);
                    return fValue;
                case 0x3D: case 0x3A: case 0x6F:
                    var dtBase = new DateTime(1900, 1, 1);
                    DateTime dtValue = data.Length == 4
                        ? dtBase.AddDays(BitConverter.ToUInt16(data, 0)).AddMinutes(BitConverter.ToUInt16(data, 2))
                        : dtBase.AddDays(BitConverter.ToInt32(data, 0)).AddMilliseconds(BitConverter.ToUInt32(data, 4) * 10 / 3.0);
                    // Date and time parameters reach SQLite as text in this form, so any fraction
                    // of a second is dropped, whereas SQL Server keeps it.
                    return dtValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case 0x28: case 0x2A:   // DATE, DATETIME2: time in 10^-scale seconds, then days since 0001-01-01
                    long iDays = data[^3] | data[^2] << 8 | data[^1] << 16, iTime = 0;
                    for (int i = data.Length - 4; i >= 0; i--)
                        iTime = iTime << 8 | data[i];
                    return new DateTime(iDays * TimeSpan.TicksPerDay + iTime * (long)Math.Pow(10, 7 - t.bScale)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                default:   // integers and bits
                    long iValue = 0;
                    for (int i = data.Length - 1; i >= 0; i--)
                        iValue = iValue << 8 | data[i];
                    return data.Length == 8 ? iValue : data.Length == 4 ? (int)iValue : data.Length == 2 ? (short)iValue : iValue;
            }
        }
        #endregion

        #region Running SQL
        /// <summary>
        /// Runs sSql with the scalar parameters bound by name and each table-valued one as a temp table; every table
        /// type that the call leaves out is an empty temp table. A failing statement undoes the whole call.
        /// </summary>
        static (List<ResultSet> results, Dictionary<string, object> outputs, int iChanges, string sError) Execute(string sSql, List<Param> parameters)
        {
            var results = new List<ResultSet>();
            var outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var temps = new List<string>();
            // The lock runs one call at a time across all connections, whereas SQL Server runs
            // sessions concurrently.
            lock (db)
            {
                Run("BEGIN");
                try
                {
                    foreach (var p in parameters.Where(p => p.Type.Columns != null))
                        temps.Add(CreateTemp(p.sName.TrimStart('@'), TableTypes[p.Type.sTypeName], (List<object[]>)p.Value));
                    foreach (var type in TableTypes.Where(t => !temps.Contains(t.Key, StringComparer.OrdinalIgnoreCase)))
                        temps.Add(CreateTemp(type.Key, type.Value, new List<object[]>()));

                    using var cmd = db.CreateCommand();
                    cmd.CommandText = sSql;
                    foreach (var p in parameters.Where(p => p.Type.Columns == null))
                        cmd.Parameters.AddWithValue(p.sName, p.Value);
                    int iChanges;
                    using (var reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0)
                                continue;
                            var result = new ResultSet();
                            for (int i = 0; i < reader.FieldCount; i++)
                                result.Names.Add(reader.GetName(i));
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                result.Rows.Add(row);
                            }
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                var values = result.Rows.Select(row => row[i]).Where(v => v != DBNull.Value).ToList();
                                string sDeclared = values.Count > 0 ? "" : reader.GetDataTypeName(i).ToUpperInvariant();
                                // Each result column is sent as bigint, float or nvarchar(max),
                                // judged from the values SQLite returned or its declared type. SQL
                                // Server sends the declared type instead, so for example an int
                                // column reads back through SqlClient as long here.
                                result.Kinds.Add(values.Count > 0 && values.All(v => v is long) || sDeclared.Contains("INT") ? 'i'
                                    : values.Count > 0 && values.All(v => v is long || v is double) || Regex.IsMatch(sDeclared, "REAL|FLOA|DOUB") ? 'f' : 's');
                            }
                            if (result.Names.Count == 1 && result.Names[0].StartsWith("@"))
                                outputs[result.Names[0]] = result.Rows.Count > 0 ? result.Rows[0][0] : DBNull.Value;
                            else
                                results.Add(result);
                        } while (reader.NextResult());
                        iChanges = reader.RecordsAffected;
                    }
                    Run("COMMIT");
                    return (results, outputs, iChanges, null);
                }
                catch (Exception ex)
                {
                    if (SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0)
                        Run("ROLLBACK");
                    return (null, null, 0, ex.Message);
                }
                finally
                {
                    foreach (string sTemp in temps)
                        Run("DROP TABLE IF EXISTS temp.[" + sTemp + "]");
                }
            }
        }

        static string CreateTemp(string sName, List<string> columns, List<object[]> rows)
        {
            Run("CREATE TEMP TABLE [" + sName + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ")");
            string sInsert = "INSERT INTO temp.[" + sName + "] VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            foreach (var row in rows)
                Run(sInsert, columns.Select((c, i) => ("@p" + i, i < row.Length ? row[i] : DBNull.Value)).ToArray());
            return sName;
        }
        #endregion

        #region Writing tokens
        static void WriteBVarChar(BinaryWriter w, string sValue)
        {
            w.Write((byte)sValue.Length);
            w.Write(Encoding.Unicode.GetBytes(sValue));
        }

        static void WriteDone(BinaryWriter w, byte bToken, ushort iStatus, ushort iCmd, long iCount)
        {
            w.Write(bToken);
            w.Write(iStatus);
            w.Write(iCmd);
            w.Write(iCount);
        }

        static void WriteEnvChange(BinaryWriter w, byte bType, byte[] values)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(values.Length + 1));
            w.Write(bType);
            w.Write(values);
        }

        static byte[] BVarChars(params string[] values)
        {
            var w = new BinaryWriter(new MemoryStream());
            foreach (string sValue in values)
                WriteBVarChar(w, sValue);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static void WriteLogin(BinaryWriter w, int iPacketSize)
        {
            byte[] name = BVarChars("SQL Server stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0x03, 0xE8 });
            // The current database is always reported as master. SQL Server instead switches to
            // the database named in the login, or fails the login.
            WriteEnvChange(w, 1, BVarChars("master", "master"));
            WriteEnvChange(w, 7, new byte[] { 5 }.Concat(Collation).Append((byte)0).ToArray());
            WriteEnvChange(w, 4, BVarChars(iPacketSize.ToString(), iPacketSize.ToString()));
            WriteDone(w, DONE, 0, 0, 0);
        }

        /// <summary>TYPE_INFO of a kind: 'i' bigint (or an int of iLen bytes), 'f' float, 's' nvarchar(max).</summary>
        static void WriteType(BinaryWriter w, char cKind, byte iLen = 8)
        {
            if (cKind == 's')
            {
                w.Write((byte)0xE7);
                w.Write((ushort)0xFFFF);
                w.Write(Collation);
            }
            else
            {
                w.Write(cKind == 'i' ? (byte)0x26 : (byte)0x6D);
                w.Write(iLen);
            }
        }

        static void WriteValue(BinaryWriter w, char cKind, object value, byte iLen = 8)
        {
            if (cKind == 's')
            {
                if (value == DBNull.Value)
                {
                    w.Write(ulong.MaxValue);
                    return;
                }
                byte[] data = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ulong)data.Length);
                if (data.Length > 0)
                {
                    w.Write(data.Length);
                    w.Write(data);
                }
                w.Write(0);
            }
            else if (value == DBNull.Value)
                w.Write((byte)0);
            else
            {
                w.Write(iLen);
                long iValue = cKind == 'i' ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : 0;
                if (cKind == 'f' && iLen == 4)
                    w.Write(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                else if (cKind == 'f')
                    w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                else if (iLen == 8)
                    w.Write(iValue);
                else if (iLen == 4)
                    w.Write((int)iValue);
                else if (iLen == 2)
                    w.Write((short)iValue);
                else
                    w.Write((byte)iValue);
            }
        }

        /// <summary>Result sets each with its DONE, or the error; then the closing token.</summary>
        static void WriteResults(BinaryWriter w, (List<ResultSet> results, Dictionary<string, object> outputs, int iChanges, string sError) run, Action<BinaryWriter> closing, byte bDone)
        {
            if (run.sError != null)
            {
                byte[] server = BVarChars("stand-in", "");
                w.Write((byte)0xAA);
                // Every error goes out as number 50000, state 1, class 16, with an empty procedure
                // name. SQL Server gives each error its own number, such as 2812 for a missing
                // procedure or 201 for an unsupplied parameter.
                w.Write((ushort)(4 + 1 + 1 + 2 + run.sError.Length * 2 + server.Length + 4));
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)run.sError.Length);
                w.Write(Encoding.Unicode.GetBytes(run.sError));
                w.Write(server);
                w.Write(1);
                WriteDone(w, bDone, DONE_ERROR, 0, 0);
                return;
            }
            byte bInner = bDone == DONEPROC ? DONEINPROC : DONE;
            foreach (var result in run.results)
            {
                w.Write((byte)0x81);
                w.Write((ushort)result.Names.Count);
                for (int i = 0; i < result.Names.Count; i++)
                {
                    w.Write(0);
                    w.Write((ushort)0x0001);
                    WriteType(w, result.Kinds[i]);
                    WriteBVarChar(w, result.Names[i]);
                }
                foreach (var row in result.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                        WriteValue(w, result.Kinds[i], row[i]);
                }
                WriteDone(w, bInner, DONE_MORE | DONE_COUNT, 0xC1, result.Rows.Count);
            }
            if (run.iChanges > 0)
                WriteDone(w, bInner, DONE_MORE | DONE_COUNT, 0xC3, run.iChanges);
            closing?.Invoke(w);
            WriteDone(w, bDone, 0, 0, 0);
        }

        static void WriteRpc(BinaryWriter w, byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.ReadBytes(r.ReadInt32() - 4);
            int iNameLength = r.ReadUInt16();
            string sProc = Regex.Replace(Encoding.Unicode.GetString(r.ReadBytes(iNameLength * 2)), @"^(\[?dbo\]?\.)?\[?|\]$", "");
            r.ReadUInt16();
            var parameters = new List<Param>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var p = new Param { sName = ReadBVarChar(r) };
                byte bStatus = r.ReadByte();
                p.bOutput = (bStatus & 0x01) != 0;
                p.bDefault = (bStatus & 0x02) != 0;   // SqlClient sends a null value as DEFAULT
                p.Type = ReadType(r);
                p.Value = ReadValue(r, p.Type);
                parameters.Add(p);
            }
            // The procedures here declare no defaults, so a parameter sent as DEFAULT fails as SQL Server's error 201.
            string sDefault = parameters.FirstOrDefault(p => p.bDefault)?.sName;
            var run = !Procedures.TryGetValue(sProc, out string sBody) ? (null, null, 0, "Could not find stored procedure '" + sProc + "'.")
                : sDefault != null ? (null, null, 0, "Procedure or function '" + sProc + "' expects parameter '" + sDefault + "', which was not supplied.")
                : Execute(sBody, parameters);
            WriteResults(w, run, writer =>
            {
                writer.Write((byte)0x79);
                writer.Write(0);
                for (int i = 0; i < parameters.Count; i++)
                {
                    var p = parameters[i];
                    if (!p.bOutput)
                        continue;
                    // Output parameters that are not an integer or float type come back as
                    // nvarchar(max), whereas SQL Server returns each with its declared type.
                    char cKind = p.Type.bType == 0x26 || p.Type.bType == 0x38 ? 'i' : p.Type.bType == 0x6D || p.Type.bType == 0x3E ? 'f' : 's';
                    byte iLen = (byte)(cKind == 's' ? 8 : p.Type.iLen);
                    writer.Write((byte)0xAC);
                    writer.Write((ushort)i);
                    WriteBVarChar(writer, p.sName);
                    writer.Write((byte)0x01);
                    writer.Write(0);
                    writer.Write((ushort)0x0001);
                    WriteType(writer, cKind, iLen);
                    WriteValue(writer, cKind, run.outputs.TryGetValue(p.sName, out object value) ? value : DBNull.Value, iLen);
                }
            }, DONEPROC);
        }
        #endregion
    }
}
