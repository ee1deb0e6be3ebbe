/*
 * Holds one action's definition and the state of its execution, with each value kept in a
 * protected field behind a plain get/set property. The ticket and email handlers in this document
 * set ExecStart, ExecStatus, ExecEnd and ticket values on an instance and then call Save. Save
 * writes those values back to the tblActionExec row whose nID equals ExecID.
 */
using System;
using VNDBUtils;

namespace MqHRITActionExec
{
    public class MqAction
    {
        protected string _name;
        protected int _actionID;
        protected int _actionType;
        protected int _actionTask;
        protected int _eventType;
        protected int _prevAction;
        protected int _actionStatus;

        /// <summary>
        /// Of the ticket fields, Save persists only the ID, state and owner. The update handler
        /// compares state and owner with the values it fetches to decide whether to save.
        /// </summary>
        protected int _ticket_ID;
        protected string _ticket_State;
        protected string _ticket_Owner;
        protected string _ticket_Status;
        protected string _ticket_Def_Vals;

        /// <summary>
        /// _exec_ID picks the tblActionExec row that Save edits. Start and end times still at
        /// DateTime.MinValue are written as NULL rather than as a date.
        /// </summary>
        protected int _exec_ID;
        protected int _exec_Comp_ID;
        protected int _exec_Status;
        protected DateTime _exec_Start;
        protected DateTime _exec_End;

        protected string _action_Command;

        /// <summary>
        /// The send-email handler overwrites these fields with their macro-resolved text before it
        /// queues the mail, so after a send they hold the resolved values.
        /// </summary>
        protected string _emailTo;
        protected string _emailFrom;
        protected string _emailCc;
        protected string _emailSubject;
        protected string _emailBody;
        protected bool _emailBodyIsHTML;
        /// <summary>
        /// Created eagerly so ADActionInfo returns an instance unless a caller assigns null.
        /// </summary>
        protected MqADActionInfo _adActionInfo = new MqADActionInfo();
        protected int _employeeID;
        protected DateTime _earliest_Start_Date;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int ActionID
        {
            get { return _actionID; }
            set { _actionID = value; }
        }

        public int EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        public int ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        public int ActionTask
        {
            get { return _actionTask; }
            set { _actionTask = value; }
        }

        public int PrevAction
        {
            get { return _prevAction; }
            set { _prevAction = value; }
        }
    
        public int TicketID
        {
            get { return _ticket_ID; }
            set { _ticket_ID = value; }
        }

        public string TicketState
        {
            get { return _ticket_State; }
            set { _ticket_State = value; }
        }

        public string TicketOwner
        {
            get { return _ticket_Owner; }
            set { _ticket_Owner = value; }
        }

        /// <summary>
        /// This is the raw string; the create-ticket handler resolves macros into a local copy, so
        /// this property keeps the unresolved text.
        /// </summary>
        public string TicketDefaultValues
        {
            get { return _ticket_Def_Vals; }
            set { _ticket_Def_Vals = value; }
        }

        public string Command
        {
            get { return _action_Command; }
            set { _action_Command = value; }
        }

        public int ExecID
        {
            get { return _exec_ID; }
            set { _exec_ID = value; }
        }

        public int ExecCompID
        {
            get { return _exec_Comp_ID; }
            set { _exec_Comp_ID = value; }
        }

        public int ExecStatus
        {
            get { return _exec_Status; }
            set { _exec_Status = value; }
        }

        public DateTime ExecStart
        {
            get { return _exec_Start; }
            set { _exec_Start = value; }
        }

        public DateTime ExecEnd
        {
            get { return _exec_End; }
            set { _exec_End = value; }
        }

        public string EmailTo
        {
            get { return _emailTo; }
            set { _emailTo = value; }
        }

        public string EmailCc
        {
            get { return _emailCc; }
            set { _emailCc = value; }
        }

        public string EmailFrom
        {
            get { return _emailFrom; }
            set { _emailFrom = value; }
        }

        public string EmailSubject
        {
            get { return _emailSubject; }
            set { _emailSubject = value; }
        }

        public string EmailBody
        {
            get { return _emailBody; }
            set { _emailBody = value; }
        }

        public bool EmailBodyIsHTML
        {
            get { return _emailBodyIsHTML; }
            set { _emailBodyIsHTML = value; }
        }
        public MqADActionInfo ADActionInfo
        {
            get { return _adActionInfo; }
            set { _adActionInfo = value; }
        }

        public int EmployeeID
        {
            get { return _employeeID; }
            set { _employeeID = value; }
        }

        public DateTime EarliestStartDate
        {
            get { return _earliest_Start_Date; }
            set { _earliest_Start_Date = value; }
        }

        /// <summary>
        /// Waiting shares its value with ACTION_STATUS_RUNNING, which the ticket handler sets once
        /// a ticket exists. Closed shares its value with ACTION_STATUS_FINISHED.
        /// </summary>
        public enum Status
        {
            Waiting = Constants.ACTION_STATUS_RUNNING,
            Closed = Constants.ACTION_STATUS_FINISHED
        }

        /// <summary>
        /// Each member takes its value from an ACTION_TASK constant, so it can be compared directly
        /// with ActionTask.
        /// </summary>
        public enum ADTask
        {
            NewUser = Constants.ACTION_TASK_CREATE_ACCOUNT,
            DisableUser = Constants.ACTION_TASK_DISABLE_ACCOUNT,
            DeleteUser = Constants.ACTION_TASK_DELETE_ACCOUNT,
            MoveUserToOU = Constants.ACTION_TASK_ASSIGN_TO_OU,
            AddUserToGroup = Constants.ACTION_TASK_ADD_TO_GROUP,
            RemoveUserFromGroup = Constants.ACTION_TASK_REMOVE_FROM_GROUP,
            ChangeUserPwd = Constants.ACTION_TASK_CHANGE_PWD,
            EnableUser = Constants.ACTION_TASK_ENABLE_ACCOUNT,
            ResetUserPwd = Constants.ACTION_TASK_RESET_PWD,
            SetUserHomeDirectory = Constants.ACTION_TASK_SET_HOME_DIR
        }

        /// <summary>
        /// Writes the execution fields of the action to its row of tblActionExec.
        /// </summary>
        public bool Save(MqDBTools404.CMqDataStore actionsDB)
        {
            // Passed by ref to GetConnection to request an ADODB connection from the data store.
            MqDBTools404.cenDSConnectionReturnEnum reqType = MqDBTools404.cenDSConnectionReturnEnum.cenDSADODB;
            ADODB.Recordset rs = new ADODB.Recordset();
            // A keyset cursor with optimistic locking lets the row be edited in place. The integer
            // ID is appended to the SQL text, so ExecID 42 gives "... WHERE [nID]=42".
            rs.Open("SELECT * FROM [tblActionExec] WHERE [nID]=" + _exec_ID, actionsDB.GetConnection(ref reqType), ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.CommandTypeEnum.adCmdText);
            // When no row matches, nothing is written and the method returns false, and each
            // calling handler returns that false in turn.
            if (rs.EOF)
            {
                rs.Close();
                return false;
            }
            // Only these six columns are updated; name, command, email and other definition values
            // are never written here.
            rs.Fields["nStatus"].Value = _exec_Status;
            // A start time that was never set stays NULL; for example, a send that fails the
            // recipient check never reaches Save at all.
            rs.Fields["dStart"].Value = (_exec_Start == DateTime.MinValue) ? (object)DBNull.Value : _exec_Start;
            rs.Fields["dEnd"].Value = (_exec_End == DateTime.MinValue) ? (object)DBNull.Value : _exec_End;
            rs.Fields["nTicketID"].Value = _ticket_ID;
            rs.Fields["tTicketState"].Value = _ticket_State;
            rs.Fields["tTicketOwner"].Value = _ticket_Owner;
            // Missing values for both arguments commit the fields already edited on the current
            // row instead of passing new field and value lists.
            rs.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            rs.Close();
            return true;
        }
    }
}
