// Stand-in for Microsoft ADO (ADODB): Connection, Recordset and Stream over Microsoft.Data.Sqlite; only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace ADODB
{
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenKeyset = 1, adOpenStatic = 3 }

    public enum LockTypeEnum { adLockUnspecified = -1, adLockOptimistic = 3 }

    public enum StringFormatEnum { adClipString = 2 }

    public enum ConnectModeEnum { adModeUnknown = 0 }

    public enum StreamOpenOptionsEnum { adOpenStreamUnspecified = -1 }

    public enum StreamWriteEnum { adWriteChar = 0 }

    public enum CommandTypeEnum { adCmdText = 1 }

    public class Connection
    {
        private readonly SqliteConnection conn;

        /// <summary>
        /// Takes a SQLite file name and opens only on the first Run, with pooling off; ADO's
        /// Connection is built empty and opened by Open with a connection string.
        /// </summary>
        public Connection(string fileName)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = fileName;
            builder.Pooling = false;
            conn = new SqliteConnection(builder.ToString());
        }

        /// <summary>
        /// Options is ignored here, while ADO uses it to tell how CommandText should be evaluated.
        /// </summary>
        public Recordset Execute(string CommandText, out object RecordsAffected, int Options)
        {
            List<object[]> rows;
            string[] names;
            int changed = Run(CommandText, null, out names, out rows);
            RecordsAffected = names.Length == 0 ? changed : -1;
            return new Recordset(names, rows);
        }

        // Runs sql with @p0, @p1, ... bound to args; returns the rows changed (-1 for a query).
        internal int Run(string sql, object[] args, out string[] names, out List<object[]> rows)
        {
            if (conn.State != System.Data.ConnectionState.Open)
            {
                conn.Open();
            }
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; args != null && i < args.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    names = new string[reader.FieldCount];
                    rows = new List<object[]>();
                    for (int i = 0; i < names.Length; i++)
                    {
                        names[i] = reader.GetName(i);
                    }
                    if (names.Length == 0)
                    {
                        return reader.RecordsAffected;
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[names.Length];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return -1;
                }
            }
        }

        private static object ToDb(object value)
        {
            if (value == null || value is DBNull || value is System.Reflection.Missing)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            return value;
        }
    }

    public class Field
    {
        private object value;

        internal bool Changed;

        internal Field(string name, object value)
        {
            Name = name;
            this.value = value ?? DBNull.Value;
        }

        public string Name { get; private set; }

        public object Value
        {
            get { return value; }
            set
            {
                this.value = value ?? DBNull.Value;
                Changed = true;
            }
        }
    }

    public class Fields
    {
        private readonly Recordset owner;

        internal Fields(Recordset owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return owner.Names.Length; }
        }

        // at EOF a field still gives its name, with no value
        public Field this[object index]
        {
            get
            {
                int i = index is string ? Array.FindIndex(owner.Names, n => string.Equals(n, (string)index, StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(index);
                if (i < 0 || i >= owner.Names.Length)
                {
                    throw new IndexOutOfRangeException("Item cannot be found in the collection: " + index);
                }
                // Reading Value at EOF gives DBNull here, where ADO raises an error because there
                // is no current record.
                return owner.EOF ? new Field(owner.Names[i], DBNull.Value) : owner.CurrentRow()[i];
            }
        }
    }

    public class Recordset
    {
        private const string RowidColumn = "__rowid";
        private Connection conn;
        private string table;
        private List<Field[]> rows = new List<Field[]>();
        private List<long> rowids;
        private int pos;
        private readonly Fields fields;

        internal string[] Names = new string[0];

        public Recordset()
        {
            fields = new Fields(this);
        }

        internal Recordset(string[] names, List<object[]> data) : this()
        {
            Load(names, data);
        }

        public bool EOF
        {
            get { return pos >= rows.Count; }
        }

        public Fields Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// CursorType, LockType and Options are ignored; whether the rows can be updated depends
        /// only on the rowid query below succeeding, whereas in ADO a read-only lock type prevents
        /// updates.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            Stream stream = Source as Stream;
            if (stream != null)
            {
                LoadXml(stream.ReadAll());
                return;
            }
            string sql = Source as string;
            conn = ActiveConnection as Connection;
            if (sql == null || conn == null)
            {
                throw new ArgumentException("Recordset.Open needs a SQL string and a Connection, or a Stream.");
            }
            Match from = Regex.Match(sql, @"\bFROM\s+(?:\[([^\]]+)\]|(\w+))", RegexOptions.IgnoreCase);
            table = !from.Success ? null : from.Groups[1].Success ? from.Groups[1].Value : from.Groups[2].Value;
            string[] names;
            List<object[]> data;
            Match select = Regex.Match(sql, @"^\s*SELECT\s+", RegexOptions.IgnoreCase);
            if (table != null && select.Success)
            {
                try
                {
                    conn.Run("SELECT [" + table + "].rowid AS [" + RowidColumn + "], " + sql.Substring(select.Length), null, out names, out data);
                    Load(names, data);
                    return;
                }
                catch (SqliteException)
                {
                    // e.g. a view, an alias or a join the rowid can't be taken from: read without it (not updatable)
                }
            }
            conn.Run(sql, null, out names, out data);
            Load(names, data);
        }

        public void MoveNext()
        {
            CurrentRow();
            pos++;
        }

        public void Close()
        {
            rows = new List<Field[]>();
            Names = new string[0];
            rowids = null;
            conn = null;
            table = null;
            pos = 0;
        }

        /// <summary>
        /// Fields and Values are ignored and only fields already set through Value are written;
        /// ADO's Update can also take field names and values to set first.
        /// </summary>
        public void Update(object Fields, object Values)
        {
            Field[] row = CurrentRow();
            List<string> sets = new List<string>();
            List<object> args = new List<object>();
            foreach (Field field in row)
            {
                if (field.Changed)
                {
                    sets.Add("[" + field.Name + "] = @p" + args.Count);
                    args.Add(field.Value);
                }
            }
            if (sets.Count == 0)
            {
                return;
            }
            if (conn == null || table == null || rowids == null)
            {
                throw new InvalidOperationException("This Recordset cannot be updated.");
            }
            args.Add(rowids[pos]);
            conn.Run("UPDATE [" + table + "] SET " + string.Join(", ", sets) + " WHERE rowid = @p" + (args.Count - 1), args.ToArray(), out _, out _);
            foreach (Field field in row)
            {
                field.Changed = false;
            }
        }

        public void AddNew(object FieldList, object Values)
        {
            if (conn == null || table == null)
            {
                throw new InvalidOperationException("This Recordset cannot be added to.");
            }
            object[] fieldList = FieldList as object[] ?? new object[] { FieldList };
            object[] values = Values as object[] ?? new object[] { Values };
            string[] columns = new string[fieldList.Length];
            string[] marks = new string[fieldList.Length];
            for (int i = 0; i < fieldList.Length; i++)
            {
                columns[i] = "[" + fieldList[i] + "]";
                marks[i] = "@p" + i;
            }
            // Writes the row straight to the table and leaves this Recordset's rows and position
            // unchanged; ADO's AddNew also makes the new record the current one.
            conn.Run("INSERT INTO [" + table + "] (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", marks) + ")", values, out _, out _);
        }

        public string GetString(StringFormatEnum StringFormat, int NumRows, string ColumnDelimeter, string RowDelimeter, string NullExpr)
        {
            StringBuilder text = new StringBuilder();
            for (int n = 0; !EOF && (NumRows < 0 || n < NumRows); n++, pos++)
            {
                Field[] row = rows[pos];
                for (int i = 0; i < row.Length; i++)
                {
                    if (i > 0)
                    {
                        text.Append(ColumnDelimeter);
                    }
                    object value = row[i].Value;
                    text.Append(value is DBNull ? NullExpr : Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                text.Append(RowDelimeter);
            }
            return text.ToString();
        }

        internal Field[] CurrentRow()
        {
            if (EOF)
            {
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            }
            return rows[pos];
        }

        private void Load(string[] names, List<object[]> data)
        {
            int skip = names.Length > 0 && names[0] == RowidColumn ? 1 : 0;
            rowids = skip == 1 ? new List<long>() : null;
            Names = new string[names.Length - skip];
            Array.Copy(names, skip, Names, 0, Names.Length);
            rows = new List<Field[]>();
            foreach (object[] values in data)
            {
                if (rowids != null)
                {
                    rowids.Add(Convert.ToInt64(values[0]));
                }
                Field[] row = new Field[Names.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = new Field(Names[i], values[i + skip]);
                }
                rows.Add(row);
            }
            pos = 0;
        }

        private void LoadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882");
            ns.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
            ns.AddNamespace("z", "#RowsetSchema");
            XmlNodeList types = doc.SelectNodes("//s:Schema//s:AttributeType", ns);
            string[] names = new string[types.Count];
            for (int i = 0; i < types.Count; i++)
            {
                names[i] = ((XmlElement)types[i]).GetAttribute("name");
            }
            List<object[]> data = new List<object[]>();
            foreach (XmlNode node in doc.SelectNodes("//rs:data//z:row", ns))
            {
                object[] values = new object[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    XmlAttribute attr = ((XmlElement)node).GetAttributeNode(names[i]);
                    values[i] = attr == null ? (object)DBNull.Value : attr.Value;
                }
                data.Add(values);
            }
            conn = null;
            table = null;
            Load(names, data);
        }
    }

    public class Stream
    {
        private readonly StringBuilder text = new StringBuilder();

        public int Position { get; set; }

        public void Open(object Source, ConnectModeEnum Mode, StreamOpenOptionsEnum Options, string UserName, string Password)
        {
            text.Clear();
            Position = 0;
        }

        public void WriteText(string Data, StreamWriteEnum Options)
        {
            text.Append(Data);
            // Position counts characters here, while ADO's Stream Position counts bytes.
            Position = text.Length;
        }

        public void Close()
        {
            text.Clear();
            Position = 0;
        }

        internal string ReadAll()
        {
            return text.ToString();
        }
    }
}
