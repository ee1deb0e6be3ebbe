/*
 * Holds the numeric codes, string names and text fragments that the action executors share: action
 * status and type codes, Active Directory task codes, execution modes, setting keys, table and
 * field names, SQL pieces and the delimiters used to build record-manager strings. Values declared
 * const are copied into calling code at compile time. The static readonly ones are read from this
 * class at run time. Several groups reuse the same numbers in separate code spaces, so a value
 * only has meaning together with the field it is compared against.
 */
#region

using System;
using MqCenX20;
using MqDBTools404;
using MqGlobal;
using MqUtilsNET;

#endregion

namespace MqHRITActionExec
{
    public class Constants
    {
        #region MqCommon constants

        /// <summary>
        /// Execution status codes stored on an action's ExecStatus. The shown executors set RUNNING
        /// (2) after a successful approval update and FINISHED (3) when an action completes.
        /// AllHiringApprovalActionsAreComplete treats any nStatus other than 3 as still pending.
        /// </summary>
        public const Int32 ACTION_STATUS_PENDING = 1;
        public const Int32 ACTION_STATUS_RUNNING = 2;
        public const Int32 ACTION_STATUS_FINISHED = 3;
        public const Int32 ACTION_STATUS_PAUSED = 4;
        
        public const Int32 PREV_ACTION_NONE = 0;

        /// <summary>
        /// State codes 1 to 3. The value 2 is also used by ACTION_STATE_IGNORE and
        /// ACTION_STATE_CLOSED, so compare each one only against the field it belongs to.
        /// </summary>
        public const Int32 STATE_ACTIVE = 1;
        public const Int32 STATE_INACTIVE = 2;
        public const Int32 STATE_PAUSED = 3;

        public const Int32 EMP_STATUS_TERMINATED = 3;

        public const Int32 ACTION_STATE_IGNORE = 2;

        /// <summary>
        /// Action type codes, numbered 1 to 8 without gaps.
        /// </summary>
        public const Int32 ACTION_TYPE_CM_TICKET = 1;
        public const Int32 ACTION_TYPE_COMMAND = 2;
        public const Int32 ACTION_TYPE_HD_TICKET = 3;
        public const Int32 ACTION_TYPE_CONNECT = 4;
        public const Int32 ACTION_TYPE_SEND_EMAIL = 5;
        public const Int32 ACTION_TYPE_APPROVAL = 6;
        public const Int32 ACTION_TYPE_ACTIVE_DIRECTORY = 7;
        public const Int32 ACTION_TYPE_REQUEST_ASSET = 8;

        //Active Directory Actions
        public const Int32 ACTION_TASK_CREATE_ACCOUNT = 1;
        /// <summary>
        /// Active Directory task codes. The values 4 and 8 are not assigned here, so the sequence
        /// is not contiguous and a new code cannot be found by counting.
        /// </summary>
        public const Int32 ACTION_TASK_DISABLE_ACCOUNT = 2;
        public const Int32 ACTION_TASK_DELETE_ACCOUNT = 3;
        public const Int32 ACTION_TASK_ASSIGN_TO_OU = 5;
        public const Int32 ACTION_TASK_ADD_TO_GROUP = 6;
        public const Int32 ACTION_TASK_REMOVE_FROM_GROUP = 7;
        public const Int32 ACTION_TASK_CHANGE_PWD = 9;
        public const Int32 ACTION_TASK_ENABLE_ACCOUNT = 10;
        public const Int32 ACTION_TASK_RESET_PWD = 11;
        public const Int32 ACTION_TASK_SET_HOME_DIR = 12;
        
        /// <summary>
        /// Resource and asset status values, which form separate code spaces from the action status
        /// codes above.
        /// </summary>
        public const Int32 RES_STATUS_PROVISIONED = 4;
        public const Int32 RES_STATUS_DEPROVISIONED = 5;
        public const Int32 RES_STATUS_DEPROVISIONING = 9;
        public const String FLD_ASSET_SUB_STATUS = "Asset_Sub_Status";
        public const Int32 RES_ASSIGNMENT_STATUS_STORAGE = 2;
        public const Int32 ASSET_STATUS_TO_BE_SCRAPPED = 12;

        //Execute Mode
        public const String EXEC_MODE_NORMAL = "1";
        /// <summary>
        /// Execution modes are strings compared with Equals against the execMode argument. In the
        /// shown handlers "1" only executes, "2" only logs what would happen and marks the action
        /// finished, and "3" logs and then executes.
        /// </summary>
        public const String EXEC_MODE_LOGGING = "2";
        public const String EXEC_MODE_NORMAL_AND_LOGGING = "3";

        //HR Integration Tool Settings
        public const cenSetting SETTING_EXT_HD_PROJECT_NAME = (cenSetting)MS_HR_INTEGRATION_TOOL_SETTINGS.EXT_HD_PROJECT_NAME;
        /// <summary>
        /// Setting keys are members of MS_HR_INTEGRATION_TOOL_SETTINGS cast to cenSetting. An enum
        /// cast is a compile-time constant, which is what lets them be declared const.
        /// </summary>
        public const cenSetting SETTING_EXT_CM_PROJECT_NAME = (cenSetting)MS_HR_INTEGRATION_TOOL_SETTINGS.EXT_CM_PROJECT_NAME;

        public const cenSetting SETTING_EXT_VIT_PATH = (cenSetting)MS_HR_INTEGRATION_TOOL_SETTINGS.EXT_VIT_PATH;
        public const cenSetting SETTING_EXT_VIT_USER = (cenSetting)MS_HR_INTEGRATION_TOOL_SETTINGS.EXT_VIT_USER;
        public const cenSetting SETTING_EXT_VIT_PWD = (cenSetting)MS_HR_INTEGRATION_TOOL_SETTINGS.EXT_VIT_PWD;
        
        
        /**Approval Action constants*/

        //Approval needed for:
        public const Int32 APPROVAL_NEEDED_FOR_ROLES = 1;
        /// <summary>
        /// Approval-needed values: 1 and 2 each select one kind, and 3, their sum, selects both.
        /// </summary>
        public const Int32 APPROVAL_NEEDED_FOR_REQS = 2;
        public const Int32 APPROVAL_NEEDED_FOR_ROLES_AND_REQS = 3;

        //Allocation Rules: 

        //From storage
        public const Int32 ALLOCATION_RULE_FROM_STORAGE = 1;

        //Create New
        public const Int32 ALLOCATION_RULE_CREATE_NEW = 2;

        //Manual
        public const Int32 ALLOCATION_RULE_MANUAL = 3;

        #endregion

        #region Constants for MqLogic

        //Tblmailque fields

        public static readonly String TBL_MAIL_QUEUE = "tblMailQueue";
        /// <summary>
        /// Column names of the mail queue table. "nID" is also the value of
        /// FLD_FULFILLMENT_ACTION_ID and FLD_DTS_FIELDS_ID, each naming a column of its own table.
        /// </summary>
        public static readonly String FLD_ID = "nID";
        public static readonly String FLD_FROM = "tFrom";
        public static readonly String FLD_RECIPIENTS = "tRecipients";
        public static readonly String FLD_CC = "mCC";
        public static readonly String FLD_SUBJECT = "tSubject";
        public static readonly String FLD_BODY_TEXT = "mBodyText";
        public static readonly String FLD_mATTACHMENTS = "mAttachments";
        public static readonly String FLD_HTML_BODY = "bHTMLBody";
        public static readonly String FLD_REPLY_TO = "tReplyTo";
        public static readonly String FLD_MESSAGE_ID = "nMessageID";
        public static readonly String FLD_REQUIRE_RECEIPT = "bRequireReceipt";

        /// <summary>
        /// Separators for record-manager strings of the form key=value;key=value. Unlike the fields
        /// around them these are neither const nor readonly, so an assignment anywhere changes
        /// every later read, including the equalOp of MqApproval instances created afterwards.
        /// </summary>
        public static String REC_MGR_DELIM = ";";
        public static String REC_MGR_EQUAL_OP = "=";

        public static readonly String MQ_LESS_THAN = "<";

        public static readonly String MQ_FIELD_MACRO_NAME = "MqField:";
        /// <summary>
        /// Concatenates to "&lt;MqField:", the opening text of a field macro.
        /// </summary>
        public static readonly String MQ_FIELD_MACRO_PREFIX = MQ_LESS_THAN + MQ_FIELD_MACRO_NAME;

        //Sql STATEMENTS
        public static readonly String SQL_SELECT = " SELECT ";
        /// <summary>
        /// Keywords are padded with a space on each side so they can be concatenated straight
        /// between identifiers.
        /// </summary>
        public static readonly String SQL_FROM = " FROM ";
        public static readonly String SQL_AND = " AND ";
        public static readonly String SQL_EQUAL = " = ";
        public static readonly String SQL_WHERE = " WHERE ";
        /// <summary>
        /// The placeholders take, in order, the column list, table, filter column and filter value.
        /// For example, "*", "tblDts", "nID", 5 formats to "SELECT * FROM tblDts WHERE nID = 5".
        /// </summary>
        public static readonly String SQL_SELECT_FROM_WHERE_EQUAL = "SELECT {0} FROM {1} WHERE {2} = {3}";
        public static readonly String SQL_ALL = "*";

        //Field Macro Transform constants

        public static readonly String TBL_FIELD_MACRO_TRANSF = "tblFieldMacroTransf";
        /// <summary>
        /// Column names of the field macro transform table.
        /// </summary>
        public static readonly String FLD_FIELD_TYPE = "tFieldType";
        public static readonly String FLD_TEXT_TO_REPLACE = "mTextToReplace";
        public static readonly String FLD_TRANSFORMATION = "mTransformation";
        public static readonly String FLD_TRANSFTYPE = "nTranfType";

        #region Constants for MqHelpDesk

        /** Helpdesk constants**/
        public static readonly String HD_CLOSED_STATE_VALUE = "Closed";

        #endregion

        #region Constants for MqCMExec

        /** Change Mgr constants **/
        public static readonly String CM_CLOSED_STATE_VALUE = "Closed";

        #endregion

        #region Constants for MqCENActionControl

        /** Action control constants **/
        public static readonly String CONNECT_ACTION_CLOSED_STATE_VALUE = "Closed";

        #endregion

        #region Constants for MqProjectSwitch

        /// <summary>
        /// Project identifiers taken from the PROJECT_ID enum. Being static readonly, they are read
        /// at run time rather than copied into callers.
        /// </summary>
        public static readonly Int32 RESOURCE_PROJECT_ID = (Int32) PROJECT_ID.MS_RESOURCE;
        public static readonly Int32 ACTIONS_PROJECT_ID = (Int32) PROJECT_ID.MS_ACTIONS;

        #endregion

        #region Constants for MqRequestAsset

        /// <summary>
        /// FLD_OWNER and FLD_ACTIONS_REQ_OWNER both name the nUserID column.
        /// </summary>
        public static readonly String FLD_SUBMITTER = "nSubmitterID";
        public static readonly String FLD_OWNER = "nUserID";

        //Actions fields:
        public static readonly String FLD_ACTIONS_ASSET_REQUEST_ID = "Asset_Request_ID";
        public static readonly String FLD_ACTIONS_REQ_ASSET_TYPE = "Requested_Asset_Type";
        public static readonly String FLD_ACTIONS_REQ_OWNER = "nUserID";
        public static readonly String FLD_ACTIONS_REQ_PROGRESS = "nSubstateID";
        /// <summary>
        /// Approver fields for levels 1 to 3. HandleStartApprovalAction requests them in this order
        /// and relies on it when indexing the returned fields.
        /// </summary>
        public static readonly String FLD_ACTIONS_REQ_LVL_1_APPR = "Voters_ID1";
        public static readonly String FLD_ACTIONS_REQ_LVL_2_APPR = "Voters_ID2";
        public static readonly String FLD_ACTIONS_REQ_LVL_3_APPR = "Voters_ID3";
        public static readonly String FLD_ACTIONS_REQ_PRIORITY = "nPriorityID";
        public static readonly String FLD_ACTIONS_NAME = "Summary";
        public static readonly String FLD_ACTIONS_USAGE_TYPE = "nUsageType";
        public static readonly String FLD_ACTIONS_ACTION_TYPE = "Action_Type";
        public static readonly String FLD_ACTIONS_EVENT_TYPE = "Event_Type";
        
        public static readonly String FLD_ACTIONS_ACTION_STARTED = "Action_Started"; 
        public static readonly String FLD_ACTIONS_APPROVAL_QUESTION = "Approval_Question";
        public static readonly String FLD_ACTIONS_MIN_VOTERS = "Minimum_Voters";
        public static readonly String FLD_ACTIONS_REQUESTED_OWNER = "Requested_Asset_Owner";
        public static readonly String FLD_ACTIONS_EMPLOYEE_ID = "Employee_ID";


        /// <summary>
        /// Request progress values in a number space of their own, apart from ACTION_STATUS_PENDING
        /// to ACTION_STATUS_PAUSED. HandleStartApprovalAction writes ACTION_STATUS_AWAITING_LVL_1
        /// (14) when it starts an approval.
        /// </summary>
        public static readonly Int32 ACTION_STATUS_COMPLETED = 7;
        public static readonly Int32 ACTION_STATUS_AWAITING_LVL_1 = 14;
        public static readonly Int32 ACTION_STATUS_AWAITING_LVL_2 = 15;
        public static readonly Int32 ACTION_STATUS_AWAITING_LVL_3 = 16;
        public static readonly Int32 ACTION_STATUS_AWAITING_FULFILLMENT = 20;
        public static readonly Int32 ACTION_STATUS_AWAITING_ASSET_CREATION = 21;
        public static readonly Int32 ACTION_STATUS_AWAITING_STORAGE_RETRIEVAL = 22;
        public static readonly Int32 ACTION_STATE_CLOSED = 2;

        //Resources fields

        public static readonly String FLD_ASSETS_NUM_REQUESTED = "Number_Requested";
        /// <summary>
        /// Field names on resource records: approver groups per level, levels needing no approval,
        /// priority, allocation rule and minimum approvers.
        /// </summary>
        public static readonly String FLD_ASSETS_VISIBLE_REQ_FLDS = "Visible_Request_Fields";
        public static readonly String FLD_ASSETS_REQ_ACT_OWNER = "Asset_Request_Owner";
        public static readonly String FLD_ASSETS_REQ_ACT_LVL_1_APPR = "Asset_Request_Level_1_Approvers";
        public static readonly String FLD_ASSETS_REQ_ACT_LVL_2_APPR = "Asset_Request_Level_2_Approvers";
        public static readonly String FLD_ASSETS_REQ_ACT_LVL_3_APPR = "Asset_Request_Level_3_Approvers";
        public static readonly String FLD_ASSETS_REQ_PRIORITY = "Request_Priority";
        public static readonly String FLD_ASSETS_NAME = "tBriefDescription";
        public static readonly String FLD_ASSETS_PROV_STATUS = "Status";
        
        public static readonly String FLD_ASSETS_NO_APPR_GRPS_LVL_1 = "No_Approval_Needed_Level_1";
        public static readonly String FLD_ASSETS_NO_APPR_GRPS_LVL_2 = "No_Approval_Needed_Level_2";
        public static readonly String FLD_ASSETS_NO_APPR_GRPS_LVL_3 = "No_Approval_Needed_Level_3";

        public static readonly String FLD_ASSETS_APPROVAL_NEEDED_FOR = "Approval_Needed_For";
        public static readonly String FLD_ASSETS_ALLOCATION_RULE = "Allocation_Rule";
        public static readonly String FLD_ASSETS_MIN_APPROVERS_REQ = "Minimum_Approvers_Required";

        //tblFulfillment
        public static readonly String TBL_FULFILLMENT = "tblFulfillment";
        public static readonly String FLD_FULFILLMENT_ACTION_ID = "nID";
        public static readonly String FLD_FULFILLMENT_ASSET_ID = "nRelID";
        //assign to type
        public static readonly Int32 ASSIGN_TYPE_EMPLOYEE = 1;

        /// <summary>
        /// MULTI_CHOICE_VAL_DELIM is the pair separator MqApproval uses. REC_MGR_FLD_VAL_DELIM and
        /// REC_MGR_FLD_DELIM hold the same "=" and ";" as REC_MGR_EQUAL_OP and REC_MGR_DELIM, so
        /// strings built with either set come out the same while these stay equal.
        /// </summary>
        public static readonly String MULTI_CHOICE_VAL_DELIM = ";";
        public static readonly String REC_MGR_FLD_VAL_DELIM = "=";
        public static readonly String REC_MGR_FLD_DELIM = ";";

        #endregion

        #region Constants for MqHRITXMLRecordsMngr

        //tblDTSFields fields

        public static readonly String TBL_DTS_FIELDS = "tblDtsFields";
        /// <summary>
        /// Key and name columns of the tblDtsFields table.
        /// </summary>
        public static readonly String FLD_DTS_FIELDS_ID = "nID";
        public static readonly String FLD_DTS_FIELDS_NAME = "tName";

        #endregion

        #endregion
    }
}
