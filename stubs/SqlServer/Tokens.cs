// Stands in for SQL Server: the TDS tokens it answers with (pre-login, login acknowledgement,
// column metadata and rows, done, error) and the result tables and errors SqlEngine hands back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerHost
{
    /// <summary>A result set: column names, kinds ('S' nvarchar, 'B' bigint, 'I' int, 'H' smallint, 'T' datetime) and rows.</summary>
    public class Table
    {
        public string[] Names;
        public string Kinds;
        public List<object[]> Rows = new List<object[]>();

        public Table(string kinds, params string[] names)
        {
            Kinds = kinds;
            Names = names;
        }
    }

    /// <summary>An error the server reports (number and message) instead of a result.</summary>
    public class SqlError : Exception
    {
        public int Number { get; private set; }

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    internal class Tokens
    {
        // Latin1_General (LCID 1033), case-insensitive, sort id 52
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream data = new MemoryStream();
        private readonly BinaryWriter w;

        public Tokens()
        {
            w = new BinaryWriter(data, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            w.Flush();
            return data.ToArray();
        }

        private void BVarChar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>Options VERSION, ENCRYPTION (2: not supported, so no TLS at all), INSTOPT, THREADID, MARS.</summary>
        public void PreLogin()
        {
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; offset += values[i].Length, i++)
                w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
            w.Write((byte)0xFF);
            foreach (byte[] v in values)
                w.Write(v);
        }

        private void EnvChange(byte type, string value)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + value.Length * 4));
            w.Write(type);
            BVarChar(value);
            BVarChar(value);
        }

        /// <summary>ENVCHANGE database, collation and packet size, LOGINACK (TDS 7.4), DONE.</summary>
        public void LoginAck(int packetSize)
        {
            // Always reports master as the current database, whatever the login asked for; a real
            // server reports the database the login actually starts in, its default or the one
            // requested.
            EnvChange(1, "master");
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            EnvChange(4, packetSize.ToString());
            const string prog = "SQL Server stand-in";
            // The LOGINACK carries a fixed program name and version, where a real server sends its
            // own product name and build.
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + prog.Length * 2));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 0x04 });
            BVarChar(prog);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            Done(0xFD, 0, 0);
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(int token, int status, long rows)
        {
            w.Write((byte)token);
            w.Write((ushort)status);
            w.Write((ushort)0);
            w.Write(rows);
        }

        public void ReturnStatus(int value)
        {
            w.Write((byte)0x79);
            w.Write(value);
        }

        public void Error(int number, byte severity, string message)
        {
            const string server = "127.0.0.1";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar("");
            w.Write(1);
        }

        /// <summary>COLMETADATA (nullable NVARCHAR(4000), INTN, DATETIMN columns), then one ROW each.</summary>
        public void Table(Table table)
        {
            // Each text column is described as nullable NVARCHAR(4000) and each number as INTN or
            // DATETIMN, whatever its declared type; a real server describes each column's own
            // type.
            w.Write((byte)0x81);
            w.Write((ushort)table.Names.Length);
            for (int i = 0; i < table.Names.Length; i++)
            {
                w.Write(0);
                w.Write((ushort)1);
                char k = table.Kinds[i];
                if (k == 'S')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                }
                else
                {
                    w.Write((byte)(k == 'T' ? 0x6F : 0x26));
                    w.Write((byte)Size(k));
                }
                BVarChar(table.Names[i]);
            }
            foreach (object[] row in table.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    char k = table.Kinds[i];
                    if (k == 'S')
                    {
                        byte[] b = row[i] == null ? null : Encoding.Unicode.GetBytes((string)row[i]);
                        w.Write((ushort)(b == null ? 0xFFFF : b.Length));
                        if (b != null)
                            w.Write(b);
                        continue;
                    }
                    w.Write((byte)(row[i] == null ? 0 : Size(k)));
                    if (row[i] == null)
                        continue;
                    if (k == 'T')
                    {
                        DateTime d = (DateTime)row[i];
                        w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                        w.Write((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                    else if (k == 'B')
                        w.Write(Convert.ToInt64(row[i]));
                    else if (k == 'I')
                        w.Write(Convert.ToInt32(row[i]));
                    else
                        w.Write(Convert.ToInt16(row[i]));
                }
            }
        }

        private static int Size(char kind)
        {
            return kind == 'B' || kind == 'T' ? 8 : kind == 'I' ? 4 : 2;
        }
    }
}
