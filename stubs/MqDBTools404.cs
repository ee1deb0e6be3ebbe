// Stand-in for MqDBTools404, the host's data stores: each store is one SQLite file of the server folder,
// created from schema.sql when first opened.
using System;
using System.Collections.Generic;
using System.IO;
using ADODB;
using Microsoft.Data.Sqlite;

namespace MqDBTools404
{
    public enum cenDSConnectionReturnEnum
    {
        dbotNewConnection,
        dsCONNECTION_READONLY,
        cenDSADODB,
        c_dsConn_Connected
    }

    public enum cenDataStoreType
    {
        cenDataStoreRecord = 32,
        cenDSUsers,
        c_dstMqRecord,
        c_dstMqActivity
    }

    public class CMqDataStore
    {
        private readonly string _fileName;
        private Connection _connection;

        public CMqDataStore(string fileName)
        {
            _fileName = fileName;
        }

        // SQLite, the one provider here
        public int GeneralProviderType
        {
            get { return 0; }
        }

        public Connection GetConnection(ref cenDSConnectionReturnEnum ConnectionType)
        {
            if (_connection == null)
            {
                if (!File.Exists(_fileName))
                {
                    CreateFromSchema();
                }
                _connection = new Connection(_fileName);
            }
            return _connection;
        }

        private void CreateFromSchema()
        {
            string schema = Path.Combine(Path.GetDirectoryName(typeof(CMqDataStore).Assembly.Location), "schema.sql");
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + _fileName + ";Pooling=False"))
            {
                conn.Open();
                SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = File.ReadAllText(schema);
                cmd.ExecuteNonQuery();
            }
        }
    }

    public class CMqDataStoreCollection
    {
        private readonly List<int> _keys = new List<int>();
        private readonly List<CMqDataStore> _items = new List<CMqDataStore>();

        internal void Set(int type, CMqDataStore dataStore)
        {
            int index = _keys.IndexOf(type);
            if (index < 0)
            {
                _keys.Add(type);
                _items.Add(dataStore);
            }
            else
            {
                _items[index] = dataStore;
            }
        }

        public object ItemsArray()
        {
            return _items.ToArray();
        }

        public object Keys()
        {
            return _keys.ToArray();
        }
    }
}
