/*
 * Loads every row of tblActionExec, joined to its action definition in tblDts, into MqAction
 * objects held in a COM Scripting dictionary keyed by the action ID as a string. For Active
 * Directory actions, Load also looks up the LDAP host and privileged account in the users data
 * store and copies them into the action's ADActionInfo. Callers must call Load before any other
 * member, because the dictionary is only created there. The executor then walks Keys and Item to
 * update running actions and to start pending ones whose predecessor has finished.
 */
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
        /// <summary>
        /// Keys are action IDs as strings and values are MqAction objects. A plain string key fails
        /// the lookup, so callers must use ActionID.ToString().
        /// </summary>
        protected Dictionary innerCollection;
        public int Count { get { return innerCollection.Count; } }
        /// <summary>
        /// Items and Keys return the dictionary's arrays as object; UpdateActiveActions and
        /// StartNextActions cast Keys to Array and walk it with its own bounds.
        /// </summary>
        public object Items { get { return innerCollection.Items(); } }
        public object Keys { get { return innerCollection.Keys(); } }

        /// <summary>
        /// The COM dictionary takes its key by ref as object, so the string is boxed into a local
        /// first.
        /// </summary>
        public bool Exists(string key)
        {
            object keyObj = key;
            return (this.innerCollection.Exists(ref keyObj));
        }

        /// <summary>
        /// The stored value is cast back to MqAction. StartNextActions checks Exists before looking
        /// up a predecessor this way.
        /// </summary>
        public MqAction Item(string key)
        {
            object keyObj = key;
            return (MqAction)this.innerCollection.get_Item(ref keyObj);
        }

        /// <summary>
        /// Fills the collection with the actions of tblActionExec, whatever their status, keyed by the action's ID.
        /// </summary>
        public void Load(CMqDataStore actionsDB, CMqDataStore usersDB)
        {
            // A new dictionary is built on each call, so a second Load replaces the earlier
            // contents rather than merging with them.
            innerCollection = new Dictionary();
            // tblActionExec.nID is aliased to Exec_ID so that it stays distinct from tblDts.nID,
            // which [tblDts].* brings in and which becomes ActionID. The inner join drops exec
            // rows whose nActionID has no tblDts row.
            string sql = "SELECT [tblActionExec].[nID] AS [Exec_ID], [nStatus], [dStart], [dEnd], [nTicketID], [tTicketState], [tTicketOwner], [tblDts].* " +
                         "FROM [tblActionExec] INNER JOIN [tblDts] ON [tblDts].[nID]=[tblActionExec].[nActionID]";
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            object recAffected = null;
            Recordset rs = actionsDB.GetConnection(ref reqType).Execute(sql, out recAffected, (int)ADODB.CommandTypeEnum.adCmdText);

            while (!rs.EOF)
            {
                MqAction action = new MqAction();
                action.ActionID = MqCenUtils.IfNullL(rs.Fields["nID"]);
                action.Name = MqCenUtils.IfNull(rs.Fields["Summary"]);
                action.ActionType = MqCenUtils.IfNullL(rs.Fields["Action_Type"]);
                action.ActionTask = MqCenUtils.IfNullL(rs.Fields["Action_Task"]);
                action.EventType = MqCenUtils.IfNullL(rs.Fields["Event_Type"]);
                action.PrevAction = MqCenUtils.IfNullL(rs.Fields["Previous_Action"]);
                action.EmployeeID = MqCenUtils.IfNullL(rs.Fields["Employee_ID"]);
                action.EarliestStartDate = MqCenUtils.IfNullDate(rs.Fields["Earliest_Start_Date"]);
                action.Command = MqCenUtils.IfNull(rs.Fields["Command"]);
                action.TicketDefaultValues = MqCenUtils.IfNull(rs.Fields["Ticket_Default_Values"]);
                action.EmailTo = MqCenUtils.IfNull(rs.Fields["Email_To"]);
                action.EmailFrom = MqCenUtils.IfNull(rs.Fields["Email_From"]);
                action.EmailCc = MqCenUtils.IfNull(rs.Fields["Email_Cc"]);
                action.EmailSubject = MqCenUtils.IfNull(rs.Fields["Email_Subject"]);
                action.EmailBody = MqCenUtils.IfNull(rs.Fields["Email_Body"]);
                // The stored flag is read as an integer: any nonzero value means HTML, and null or
                // 0 means plain text.
                action.EmailBodyIsHTML = MqCenUtils.IfNullL(rs.Fields["Email_Body_Is_HTML"]) != 0;
                action.ExecID = MqCenUtils.IfNullL(rs.Fields["Exec_ID"]);
                action.ExecStatus = MqCenUtils.IfNullL(rs.Fields["nStatus"]);
                action.ExecStart = MqCenUtils.IfNullDate(rs.Fields["dStart"]);
                action.ExecEnd = MqCenUtils.IfNullDate(rs.Fields["dEnd"]);
                action.TicketID = MqCenUtils.IfNullL(rs.Fields["nTicketID"]);
                action.TicketState = MqCenUtils.IfNull(rs.Fields["tTicketState"]);
                action.TicketOwner = MqCenUtils.IfNull(rs.Fields["tTicketOwner"]);

                if (action.ActionType == Constants.ACTION_TYPE_ACTIVE_DIRECTORY)
                {
                    // These start empty. They stay empty when the LDAP lookup finds no row or
                    // fails, because GetLDAPAuthInfo only assigns them on a hit.
                    string ldapDomain = "", ldapUser = "", ldapPwd = "";
                    GetLDAPAuthInfo(usersDB, MqCenUtils.IfNullL(rs.Fields["LDAP_Domain"]), ref ldapDomain, ref ldapUser, ref ldapPwd);
                    action.ADActionInfo.Domain = ldapDomain;
                    action.ADActionInfo.PrivilegedUserName = ldapUser;
                    action.ADActionInfo.PrivilegedUserPwd = ldapPwd;
                    action.ADActionInfo.UserName = MqCenUtils.IfNull(rs.Fields["AD_User_Name"]);
                    action.ADActionInfo.Password = MqCenUtils.IfNull(rs.Fields["AD_Password"]);
                    action.ADActionInfo.OU = MqCenUtils.IfNull(rs.Fields["AD_OU"]);
                    action.ADActionInfo.GroupName = MqCenUtils.IfNull(rs.Fields["AD_Group"]);
                    action.ADActionInfo.FirstName = MqCenUtils.IfNull(rs.Fields["AD_First_Name"]);
                    action.ADActionInfo.LastName = MqCenUtils.IfNull(rs.Fields["AD_Last_Name"]);
                    action.ADActionInfo.HomeDirectory = MqCenUtils.IfNull(rs.Fields["AD_Home_Directory"]);
                }

                // The key is the action definition ID, not the exec ID. Each action may have only
                // one exec row, because the dictionary's Add throws on a key that is already
                // present.
                object key = action.ActionID.ToString();
                object item = action;
                innerCollection.Add(ref key, ref item);
                rs.MoveNext();
            }
            rs.Close();
        }

        /// <summary>
        /// Reads the tblLDAP row whose nID is ldapDomainID and returns its host, user name and
        /// password through the ref arguments. Errors are logged and swallowed, so the caller goes
        /// on with whatever values it passed in.
        /// </summary>
        private void GetLDAPAuthInfo(CMqDataStore usersDB, int ldapDomainID, ref string ldapDomain, ref string ldapUser, ref string ldapPwd)
        {
            try
            {
                string sql = "SELECT [tHost], [tUserName], [tPassword] FROM [tblLDAP] WHERE [nID]=" + ldapDomainID;
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                object recAffected = null;

                Recordset rs = usersDB.GetConnection(ref reqType).Execute(sql,  out recAffected, (int)ADODB.CommandTypeEnum.adCmdText);

                // Only the first matching row is used. When there is no row, the outputs keep
                // their incoming values.
                if (!rs.EOF)
                {
                    ldapDomain = MqCenUtils.IfNull(rs.Fields["tHost"]);
                    ldapUser = MqCenUtils.IfNull(rs.Fields["tUserName"]);
                    ldapPwd = MqCenUtils.IfNull(rs.Fields["tPassword"]);
                }
                rs.Close();
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }	

        }

    }
}
