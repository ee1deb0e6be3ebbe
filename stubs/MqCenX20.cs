// Stand-in for MqCenX20, the host application (the service-desk server): the app over a server folder of SQLite
// files (system.db holds its projects, data stores, settings and users), its projects, their records manager
// over the project's record store (tblDts) and the settings; only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;
using ADODB;
using MqCenUtilsNET;
using MqDBTools404;

namespace MqCenX20
{
    public interface IMqCenApp : _IMqCenApp
    {
    }

    public interface IMqRecordsMgr : _IMqRecordsMgr
    {
    }

    public class CMqCenApp : IMqCenApp
    {
        private readonly string _serverLocation;
        private readonly CMqProjectCollection _projects = new CMqProjectCollection();
        private readonly Dictionary<string, CMqDataStore> _files = new Dictionary<string, CMqDataStore>();
        private CMqProject _currentProject;

        public CMqCenApp(string serverLocation)
        {
            _serverLocation = Path.GetFullPath(serverLocation);
        }

        public string ServerLocation
        {
            get { return _serverLocation; }
        }

        public CMqProjectCollection Projects
        {
            get { return _projects; }
        }

        public CMqProject CurrentProject
        {
            get { return _projects.Contains(_currentProject) ? _currentProject : null; }
        }

        public CMqDataStoreCollection DataStores
        {
            get { return GetDataStores(0); }
        }

        // opens a project by ID or name and makes it the current one; null when there is no such project
        public CMqProject OpenProject(ref object Project, ref bool fServerFiles)
        {
            string where = Project is string ? "[tName]='" + ((string)Project).Replace("'", "''") + "'" : "[nID]=" + Convert.ToInt32(Project);
            Recordset rs = Execute("SELECT [nID] FROM [tblProjects] WHERE " + where);
            if (rs.EOF)
                return null;
            _currentProject = _projects.Open(this, MqCenUtils.IfNullL(rs.Fields[0]));
            return _currentProject;
        }

        // the app's own stores (project 0), replaced by type by those of the project
        internal CMqDataStoreCollection GetDataStores(int projectID)
        {
            CMqDataStoreCollection dataStores = new CMqDataStoreCollection();
            Recordset rs = Execute("SELECT [nType], [tFile] FROM [tblDataStores] WHERE [nProjectID] IN (0, " + projectID + ") ORDER BY [nProjectID]");
            while (!rs.EOF)
            {
                dataStores.Set(MqCenUtils.IfNullL(rs.Fields[0]), GetFile(MqCenUtils.IfNull(rs.Fields[1])));
                rs.MoveNext();
            }
            return dataStores;
        }

        private CMqDataStore GetFile(string fileName)
        {
            CMqDataStore dataStore;
            if (!_files.TryGetValue(fileName, out dataStore))
            {
                dataStore = new CMqDataStore(Path.Combine(_serverLocation, fileName));
                _files.Add(fileName, dataStore);
            }
            return dataStore;
        }

        private Recordset Execute(string sql)
        {
            object recordsAffected;
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            return GetFile("system.db").GetConnection(ref reqType).Execute(sql, out recordsAffected, 1);
        }
    }

    public class CMqProjectCollection
    {
        private readonly Dictionary<int, CMqProject> _projects = new Dictionary<int, CMqProject>();

        internal CMqProject Open(CMqCenApp app, int projectID)
        {
            CMqProject project;
            if (!_projects.TryGetValue(projectID, out project))
            {
                project = new CMqProject(app, projectID);
                _projects.Add(projectID, project);
            }
            return project;
        }

        internal bool Contains(CMqProject project)
        {
            return project != null && _projects.ContainsValue(project);
        }

        public void Remove(ref object Index)
        {
            _projects.Remove(Convert.ToInt32(Index));
        }
    }

    public class CMqProject
    {
        private readonly CMqCenApp _app;
        private readonly int _projectID;

        internal CMqProject(CMqCenApp app, int projectID)
        {
            _app = app;
            _projectID = projectID;
        }

        public int ProjectID
        {
            get { return _projectID; }
        }

        public CMqRecordsMgr Record
        {
            get { return new CMqRecordsMgr(MqCenUtils.GetDataStore(GetAllDataStores(), cenDataStoreType.cenDataStoreRecord)); }
        }

        public CMqDataStoreCollection GetAllDataStores()
        {
            return _app.GetDataStores(_projectID);
        }
    }

    // Record information is "key=value;key=value", a key being a field name or a field ID of tblDtsFields.
    public class CMqRecordsMgr : _CMqRecordsMgr, IMqRecordsMgr, MqCenInt.IMqERecordsMgr
    {
        private readonly CMqDataStore _dataStore;

        internal CMqRecordsMgr(CMqDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        private Connection Connection
        {
            get
            {
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                return _dataStore.GetConnection(ref reqType);
            }
        }

        private Recordset Open(string sql)
        {
            Recordset rs = new Recordset();
            rs.Open(sql, Connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, (int)CommandTypeEnum.adCmdText);
            return rs;
        }

        private string FieldName(string key)
        {
            int fieldID;
            if (!int.TryParse(key, out fieldID))
                return key.Trim();
            object recordsAffected;
            Recordset rs = Connection.Execute("SELECT [tName] FROM [tblDtsFields] WHERE [nID]=" + fieldID, out recordsAffected, 1);
            if (rs.EOF)
                throw new ArgumentException("No field with ID " + fieldID);
            return MqCenUtils.IfNull(rs.Fields[0]);
        }

        private List<KeyValuePair<string, string>> Parse(string recordInformation, bool urlDecode)
        {
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            foreach (string pair in recordInformation.Split(';'))
            {
                int equal = pair.IndexOf('=');
                if (equal > 0)
                {
                    string value = pair.Substring(equal + 1);
                    values.Add(new KeyValuePair<string, string>(FieldName(pair.Substring(0, equal)), urlDecode ? WebUtility.UrlDecode(value) : value));
                }
            }
            return values;
        }

        // adds a record and returns its nID
        public int Add(ref string strRecordInformation, ref bool blnUrlDecode, bool blnConvertFieldValuesToUTF16ForSave = false)
        {
            List<KeyValuePair<string, string>> values = Parse(strRecordInformation, blnUrlDecode);
            int recordID = MqCenUtils.GetNewID(Connection, "tblDts", "nID");
            object[] fields = new object[values.Count + 1];
            object[] fieldValues = new object[values.Count + 1];
            fields[0] = "nID";
            fieldValues[0] = recordID;
            for (int i = 0; i < values.Count; i++)
            {
                fields[i + 1] = values[i].Key;
                fieldValues[i + 1] = values[i].Value;
            }
            Recordset rs = Open("SELECT * FROM [tblDts] WHERE 0=1");
            rs.AddNew(fields, fieldValues);
            rs.Close();
            return recordID;
        }

        public bool Update(ref string strRecordInformation, ref int lngRecordID, ref bool blnUrlDecode, bool blnConvertFieldValuesToUTF16ForSave = false)
        {
            bool recordUpdated = false;
            return Update(ref strRecordInformation, ref lngRecordID, ref blnUrlDecode, blnConvertFieldValuesToUTF16ForSave, false, ref recordUpdated);
        }

        // writes the values to the record; false when there is no such record
        public bool Update(ref string strRecordInformations, ref int lngRecordID, ref bool blnUrlDecode, bool blnConvertFieldValuesToUTF16ForSave, bool blnOnlyUpdateIfChanged, ref bool blnRecordUpdated)
        {
            Recordset rs = Open("SELECT * FROM [tblDts] WHERE [nID]=" + lngRecordID);
            blnRecordUpdated = !rs.EOF;
            if (blnRecordUpdated)
            {
                foreach (KeyValuePair<string, string> value in Parse(strRecordInformations, blnUrlDecode))
                {
                    rs.Fields[value.Key].Value = value.Value;
                }
                rs.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            }
            rs.Close();
            return blnRecordUpdated;
        }

        // the listed fields of the record, in ADO's persisted XML
        public string GetInfo(ref int lngRecordID, ref string strFieldsName, string strConditionFieldName = null, object varConditionValue = null)
        {
            List<string> names = new List<string>();
            foreach (string key in strFieldsName.Split(';'))
            {
                names.Add(FieldName(key));
            }
            object recordsAffected;
            Recordset rs = Connection.Execute("SELECT [" + string.Join("], [", names) + "] FROM [tblDts] WHERE [nID]=" + lngRecordID, out recordsAffected, 1);

            XNamespace s = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";
            XNamespace dt = "uuid:C2F41010-65B3-11d1-A29F-00C04FC29D2E";
            XNamespace rsNs = "urn:schemas-microsoft-com:rowset";
            XNamespace z = "#RowsetSchema";
            XElement elementType = new XElement(s + "ElementType", new XAttribute("name", "row"), new XAttribute("content", "eltOnly"));
            for (int i = 0; i < names.Count; i++)
            {
                elementType.Add(new XElement(s + "AttributeType", new XAttribute("name", names[i]), new XAttribute(rsNs + "number", i + 1)));
            }
            XElement data = new XElement(rsNs + "data");
            while (!rs.EOF)
            {
                XElement row = new XElement(z + "row");
                for (int i = 0; i < names.Count; i++)
                {
                    if (!MqCenUtils.IsNullValue(rs.Fields[i]))
                        row.Add(new XAttribute(names[i], MqCenUtils.IfNull(rs.Fields[i])));
                }
                data.Add(row);
                rs.MoveNext();
            }
            return new XElement("xml", new XAttribute(XNamespace.Xmlns + "s", s), new XAttribute(XNamespace.Xmlns + "dt", dt),
                new XAttribute(XNamespace.Xmlns + "rs", rsNs), new XAttribute(XNamespace.Xmlns + "z", z),
                new XElement(s + "Schema", new XAttribute("id", "RowsetSchema"), elementType), data).ToString();
        }

        public object GetValueOfField(int lngRecordID, string strFieldName)
        {
            object recordsAffected;
            Recordset rs = Connection.Execute("SELECT [" + strFieldName + "] FROM [tblDts] WHERE [nID]=" + lngRecordID, out recordsAffected, 1);
            return rs.EOF ? null : rs.Fields[0].Value;
        }
    }

    public class CMqSetting
    {
        // the setting's value from tblSettings, "" when unset
        public string GetSettingValue(ref Connection conn, ref cenSetting setting)
        {
            object recordsAffected;
            Recordset rs = conn.Execute("SELECT [tValue] FROM [tblSettings] WHERE [nID]=" + (int)setting, out recordsAffected, 1);
            return rs.EOF ? "" : MqCenUtils.IfNull(rs.Fields[0]);
        }
    }

    public class CMqField
    {
        public string FieldName { get; set; }
        public string TableName { get; set; }
        public cenDataStoreType TableDSType { get; set; }
    }

    public class CMqMacroCollection
    {
    }
}
