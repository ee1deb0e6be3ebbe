// Stand-in for VNDBUtils, the host's data-set helpers over a data store.
using System.Data;
using System.Net;
using ADODB;
using MqDBTools404;

namespace VNDBUtils
{
    public class VNDataStore
    {
        private readonly CMqDataStore _dataStore;

        public VNDataStore(CMqDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public CMqDataStore MQDataStore
        {
            get { return _dataStore; }
        }

        // the rows of a query as the first table of a data set; a statement gives an empty table
        public DataSet ExecuteQuery(string sql)
        {
            object recordsAffected;
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            Recordset rs = _dataStore.GetConnection(ref reqType).Execute(sql, out recordsAffected, 1);
            DataTable table = new DataTable();
            for (int i = 0; i < rs.Fields.Count; i++)
            {
                table.Columns.Add(rs.Fields[i].Name, typeof(object));
            }
            while (!rs.EOF)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < rs.Fields.Count; i++)
                {
                    row[i] = rs.Fields[i].Value;
                }
                table.Rows.Add(row);
                rs.MoveNext();
            }
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(table);
            return dataSet;
        }
    }

    public static class VNString
    {
        // encodes a value for record information so that it reads back whole
        public static string PropStringEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }
    }
}
