using System;
using System.Collections.Generic;
using ADODB;
using Scripting;

using MqDBTools404;
using MqCenUtilsNET;
using MqUtilsNET;

namespace MqHRITActionExec
{
    public class MqActionCol
    {
        protected Dictionary innerCollection;
        public int Count { get { return innerCollection.Count; } }
        public object Items { get { return innerCollection.Items(); } }
        public object Keys { get { return innerCollection.Keys(); } }

        public bool Exists(string key)
        {
            object keyObj = key;
            return (this.innerCollection.Exists(ref keyObj));
        }

        private void GetLDAPAuthInfo(CMqDataStore usersDB, int ldapDomainID, ref string ldapDomain, ref string ldapUser, ref string ldapPwd)
        {
            try
            {
                string sql = "SELECT [tHost], [tUserName], [tPassword] FROM [tblLDAP] WHERE [nID]=" + ldapDomainID;
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                object recAffected = null;

                Recordset rs = usersDB.GetConnection(ref reqType).Execute(sql,  out recAffected, (int)ADODB.CommandTypeEnum.adCmdText);

                if (!rs.EOF)
                {
                    ldapDomain = MqCenUtils.IfNull(rs.Fields["tHost"]);
                    ldapUser = MqCenUtils.IfNull(rs.Fields["tUserName"]);
                    ldapPwd = MqCenUtils.IfNull(rs.Fields["tPassword"]);
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }	

        }

    }
}
