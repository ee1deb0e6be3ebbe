// Stand-in for MqCenInt's group manager, the host's groups of an employee, read from the users store.
using System;
using System.Collections.Generic;
using ADODB;
using MqCenUtilsNET;
using MqDBTools404;

namespace MqCenInt
{
    public class CMqGroupMgr : IMqGroupMgr
    {
        private CMqDataStore _usersDS;

        public void Initialize(object objUsersDS)
        {
            _usersDS = (CMqDataStore)objUsersDS;
        }

        // the names of the user's groups
        public object GetGroups(bool blnGetAllGroups, object User, ref object arrGroupIDs)
        {
            string sql = "SELECT [tblGroups].[tName] FROM [tblGroups] INNER JOIN [tblUserGroups] ON [tblUserGroups].[nGroupID]=[tblGroups].[nID]" +
                         " WHERE [tblUserGroups].[nUserID]=" + Convert.ToInt32(User);
            object recordsAffected;
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            Recordset rs = _usersDS.GetConnection(ref reqType).Execute(sql, out recordsAffected, 1);
            List<object> groups = new List<object>();
            while (!rs.EOF)
            {
                groups.Add(MqCenUtils.IfNull(rs.Fields[0]));
                rs.MoveNext();
            }
            return groups.ToArray();
        }
    }
}
