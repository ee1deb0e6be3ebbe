/*
 * Drives employee and resource lifecycle actions. It queues the actions matching an employee's or
 * a resource's event, marks job rows terminated once their end date and time have passed, and
 * deprovisions the employees or job resources affected. It also advances the queue loaded by
 * MqActionCol. Running actions are polled through per-type handlers, for example to follow ticket
 * state. Pending actions are started through StartAction once their earliest start date has passed
 * and any predecessor has finished. Settings stored in the data stores choose the job table, the
 * execution mode and the external connection details. Most methods log errors and return quietly
 * instead of throwing, so one failed step does not stop the later ones.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using ADODB;
using Scripting;

using MqCenInt;
using MqCenUtilsNET;
using MqCenX20;
using MqDBTools404;
using MqUtilsNET;


namespace MqHRITActionExec
{
    [ComVisible(true)]
    public partial class MqHRITActionExec : IMqHRITActionExec
    {
        #region Constants
        const string ACTIONS_PROJECT_NAME = "Actions";
        const int USERS_PROJECT_ID = 8;
        const int RESOURCE_PROJECT_ID = 15;
        #endregion

        #region Methods

        /// <summary>
        /// GetActionIDs returns the matching action IDs as a string, where an empty string means
        /// there is nothing to queue. The IDs are then added to the exec table together with the
        /// users data store. Exceptions are logged and not rethrown.
        /// </summary>
        [ComVisible(true)]
        public void AddActionsToBeExecuted(CMqDataStore resourcesDat, CMqDataStore actionsDat, int employeeID, actionEventType type, IMqCenApp cenApp)
        {
            try
            {
                MqUtilsNET.MqEventLog.LogInformation("In AddActionsToBeExecuted", MqEventLog.EventLogLevel.dbgGeneral);

                // If either data store is null, the method does nothing and logs nothing.
                if (resourcesDat != null && actionsDat != null)
                {
                    string actionIDs = GetActionIDs(employeeID, type, actionsDat);
                    MqUtilsNET.MqEventLog.LogInformation("actionIDs=" + actionIDs, MqEventLog.EventLogLevel.dbgGeneral);
                    if (actionIDs != "")
                    {
                        CMqDataStore usersDatastore = MqCenUtils.GetDataStore(cenApp.DataStores, cenDataStoreType.cenDSUsers);
                        AddActionsToExecTable(actionsDat, actionIDs, usersDatastore);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Does the same as AddActionsToBeExecuted, but selects actions by resource ID and status.
        /// For deprovisioning it also sets the resource status: "deprovisioning" when actions were
        /// queued and still have to run, or "deprovisioned" straight away when no action applies.
        /// </summary>
        [ComVisible(true)]
        public void AddActionsToBeExecutedByResource(CMqDataStore resourcesDat, CMqDataStore actionsDat, int resourceID, int resourceStatus, actionEventType type, IMqCenApp cenApp)
        {
            try
            {

                if (resourcesDat != null && actionsDat != null)
                {
                    string actionIDs = GetActionIDsByResource(resourceID, resourceStatus, type, resourcesDat, actionsDat);
                    if (actionIDs != "")
                    {
                        CMqDataStore usersDatastore = MqCenUtils.GetDataStore(cenApp.DataStores, cenDataStoreType.cenDSUsers);
                        AddActionsToExecTable(actionsDat, actionIDs, usersDatastore);

                        if (type == actionEventType.deprovisioning)
                            SetResourceStatus(resourceID, Constants.RES_STATUS_DEPROVISIONING, cenApp);
                    }
                    else
                    {
                        if (type == actionEventType.deprovisioning)
                            SetResourceStatus(resourceID, Constants.RES_STATUS_DEPROVISIONED, cenApp);
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        
        
        /// <summary>
        /// Marks job rows whose end has passed as terminated, then goes through every terminated
        /// job row. If the employee still holds another active job, only the resources tied to this
        /// job's position, and to any title, department or unit no other job of theirs shares, are
        /// terminated. Otherwise deprovisioning actions are queued and the employee is marked
        /// terminated.
        /// </summary>
        private void CheckForNewlyTerminatedEmployees(IMqCenApp cenApp, CMqDataStore resourcesDat, CMqDataStore actionsDat, CMqDataStore usersDB)
        {
            try
            {
                MqUtilsNET.MqEventLog.LogInformation("In CheckForNewlyTerminatedEmployees", MqEventLog.EventLogLevel.dbgGeneral);

                // First, make sure the job status is correct
                SetStatusForTerminatedEmployeeJobs(cenApp, usersDB);

                // The query selects every job row with terminated status, so rows already handled
                // in an earlier pass are visited again.
                Recordset rs = GetRecentlyTerminatedEmployees(usersDB, cenApp);

                while (!rs.EOF)
                {

                    // Calculating the time to wait
                    DateTime endDate = MqCenUtils.MergeDateAndTime(MqCenUtils.IfNullDate(rs.Fields["End_Date"]),
                                                                    MqCenUtils.IfNullDate(rs.Fields["End_Time"]));

                    // The end date and end time are merged first. An end of 10:00 checked at 10:05
                    // gives 300 seconds, which is greater than 0, so the row is processed; an end
                    // still in the future is skipped.
                    TimeSpan timeInterval = DateTime.Now.Subtract(endDate);

                    if (timeInterval.TotalSeconds > 0)
                    {
                        int employeeID = MqCenUtils.IfNullL(rs.Fields["nID"]);
                        // The active-job check decides between partial termination (this job's
                        // resources only) and full deprovisioning of the employee.
                        if (EmployeeHasActiveJobs(employeeID, usersDB, cenApp))
                        {
                            // If the employee is still active in a job position, just terminate resources associated with the job that ended.

                            // Terminating resources associated with the specific job ID

                            int jobPosition = MqCenUtils.IfNullL(rs.Fields["Job_Position"]);
                            TerminateJobResources(resourcesDat, actionsDat, employeeID, jobPosition, cenApp);

                            // Checking the other Job properties to see if they also changed. If they have changed to a position that doesnt exist
                            // fo this employee then we need to terminate resources attached to those (if they aren't used by other jobs also)
                            string[] depProps = new string[] { "Job_Title", "Department", "Unit" };

                            // The value of each property column is passed as the ID to terminate,
                            // in the same way as the job position above. It is terminated only
                            // when no other job of the employee has the same value in that column.
                            for (int i = depProps.GetLowerBound(0); i <= depProps.GetUpperBound(0); i++)
                            {
                                int prop = MqCenUtils.IfNullL(rs.Fields[depProps[i]]);
                                if (!EmployeeHasOtherJobsSameRole(employeeID, prop, depProps[i], usersDB, cenApp))
                                {
                                    // The employee doesnt have any other jobs that have the same prop, so we need to terminate
                                    // any assets linked to it
                                    TerminateJobResources(resourcesDat, actionsDat, employeeID, prop, cenApp);
                                }
                            }
                        }
                        else
                        {
                            // Adding deprovisioning actions, then we can terminate the employee
                            // This will create the deprovisioning actions and link them to job resources
                            AddActionsToBeExecuted(resourcesDat, actionsDat, employeeID, actionEventType.deprovisioning, cenApp);
                            // Deprovisioning actions are queued before the employee is marked
                            // terminated.
                            SetEmployeeTerminated(employeeID, cenApp);

                        }

                        // This runs in both branches, after the job or employee handling, for the
                        // same employee.
                        SetResourceProvisionedStatus(cenApp, resourcesDat, actionsDat, actionEventType.deprovisioning, employeeID);
                    }

                    rs.MoveNext();

                }
                rs.Close();
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(MqException.Wrap(ex));
            }
        }
        
        
        
        /// <summary>
        /// Sets the correct employment status for all employees with job end dates in the past.
        /// </summary>
        /// <param name="usersDB">A CMqDatastore that points to the user database.</param>
        private bool SetStatusForTerminatedEmployeeJobs(IMqCenApp cenApp, CMqDataStore usersDB)
        {
            try
            {
                MqEventLog.LogInformation("In SetStatusForTerminatedEmployeeJobs", MqEventLog.EventLogLevel.dbgGeneral);

                MqCenInt.IMqSQLWhereHelper sqlWhereHelper = new MqSQL10.CMqSQLWhereHelperClass();
                // The current time is formatted twice by the SQL helper for the users database's
                // provider: once as a date literal and once as a time literal, so they can be
                // compared with End_Date and End_Time.
                string date = sqlWhereHelper.FormatValue(DateTime.Now.ToString(), 8, (int)usersDB.GeneralProviderType, false);
                string time = sqlWhereHelper.FormatValue(DateTime.Now.ToString(), 101, (int)usersDB.GeneralProviderType, false);
                string table = GetJobTable(cenApp);
                // If the helper returns an empty date, no rows are touched, yet the method still
                // returns true. It returns false only when an exception is thrown.
                if (date != "")
                {

                    // A row qualifies when its end date is before today, or is today with an
                    // earlier end time, and its status is not already terminated, with null status
                    // included.
                    string sql = "SELECT [nID], [Employment_Status] FROM [" + table + "] WHERE ([End_Date] < " + date + " OR ([End_Date] = " + date + " AND [End_Time] < " + time + ")) AND ([Employment_Status] <> " + Constants.EMP_STATUS_TERMINATED + " OR [Employment_Status] IS NULL)";
                    MqUtilsNET.MqEventLog.LogInformation("sql=" + sql, MqEventLog.EventLogLevel.dbgGeneral);

                    cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                    Recordset rs = new Recordset();
                    // A static cursor with optimistic locking is opened so that the rows can be
                    // edited in place; Execute's default cursor would not permit the Update below.
                    rs.Open(sql, usersDB.GetConnection(ref reqType), CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, (int)CommandTypeEnum.adCmdText);
                    if (!rs.EOF)
                    {
                        while (!rs.EOF)
                        {
                            rs.Fields["Employment_Status"].Value = Constants.EMP_STATUS_TERMINATED;
                            // The Missing arguments make Update write the field change already
                            // made on the current row, and the change is saved row by row.
                            rs.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                            rs.MoveNext();
                        }
                    }
                    rs.Close();
                }
                return (true);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return (false);
            }
        }


        /// <summary>
        /// Returns every job row with terminated status, from the table GetJobTable chooses. It
        /// returns null on error. The caller owns the recordset and must close it.
        /// </summary>
        private Recordset GetRecentlyTerminatedEmployees(CMqDataStore usersDB, IMqCenApp cenApp)
        {
            try
            {

                string table = GetJobTable(cenApp);
                string sql = "SELECT [nID], [Job_Position], [Job_Title], [Department], [Unit], [End_Date], [End_Time] FROM [" + table + "] WHERE [Employment_Status]=" + Constants.EMP_STATUS_TERMINATED;
                object recAffected = null;
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                return usersDB.GetConnection(ref reqType).Execute(sql, out recAffected, 0);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return null;
            }
        }

        /// <summary>
        /// Polls only the actions whose exec status is running, and hands each one to the handler
        /// for its type so that the handler can follow external state and save changes. Ticket
        /// actions are polled only once they have a ticket ID. Active Directory actions and
        /// unlisted types are left alone.
        /// </summary>
        private void UpdateActiveActions(MqActionCol actions, CMqDataStore actionsDB, CMqProject project, string userName, string password, string sessionInfo, string hdProject, string cmProject, IMqCenApp cenApp)
        {
            try
            {
                MqUtilsNET.MqEventLog.LogInformation("In UpdateActiveActions", MqEventLog.EventLogLevel.dbgGeneral);

                // The dictionary's key array is walked from its own lower bound to its upper
                // bound, not from zero, since a COM array's lower bound is not fixed.
                Array keys = (Array)actions.Keys;
                for (int i = keys.GetLowerBound(0); i <= keys.GetUpperBound(0); i++)
                {
                    MqAction actTemp = actions.Item(keys.GetValue(i).ToString());
                    if (actTemp.ExecStatus == Constants.ACTION_STATUS_RUNNING)
                    {
                        switch (actTemp.ActionType)
                        {
                            case Constants.ACTION_TYPE_ACTIVE_DIRECTORY:
                                // Active Directory actions - nothing to do
                                break;
                            case Constants.ACTION_TYPE_HD_TICKET:
                                // HelpDesk action
                                if (actTemp.TicketID > 0)
                                {
                                    MqHDTicket helpDesk = new MqHDTicket();
                                    helpDesk.HandleUpdateHelpDeskTicket(actTemp, actionsDB, userName, password, sessionInfo, hdProject);
                                }
                                break;
                            case Constants.ACTION_TYPE_CM_TICKET:
                                // Change Management action
                                if (actTemp.TicketID > 0)
                                {
                                    MqCMTicket changeRequest = new MqCMTicket();
                                    changeRequest.HandleUpdateChangeMgmtTicket(actTemp, actionsDB, userName, password, sessionInfo, cmProject);
                                }
                                break;
                            case Constants.ACTION_TYPE_CONNECT:
                                // Manual action
                                MqManual manual = new MqManual();
                                manual.HandleActionUpdated(actTemp, actionsDB, ref project);
                                break;
                            case Constants.ACTION_TYPE_APPROVAL:
                                // Approval action
                                MqApproval approval = new MqApproval();
                                approval.HandleApprovalUpdated(actTemp, actionsDB, ref project, cenApp);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// The execution mode is read once per pass from a setting in the users database; an empty
        /// value means normal mode. It returns true unless an exception escapes, whether or not any
        /// action started.
        /// </summary>
        private bool StartNextActions(IMqCenApp cenApp, MqActionCol actions, CMqDataStore actionsDB, CMqProject project, string userName, string password, string sessionInfo, string hdProject, string cmProject)
        {
            try
            {
                Array keys = (Array)actions.Keys;
                cenSetting setting = (cenSetting)432;
                CMqSetting cmqSetting = new MqCenX20.CMqSetting();

                CMqDataStore usersDatastore = MqCenUtils.GetDataStore(project.GetAllDataStores(), cenDataStoreType.cenDSUsers);
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                ADODB.Connection conn = usersDatastore.GetConnection(ref reqType);
                string execMode = cmqSetting.GetSettingValue(ref conn, ref setting);
                if (execMode == "")
                    execMode = Constants.EXEC_MODE_NORMAL;

                for (int i = keys.GetLowerBound(0); i <= keys.GetUpperBound(0); i++)
                {
                    MqAction actTemp = actions.Item(keys.GetValue(i).ToString());
                    if (actTemp != null)
                    {
                        // An action with no predecessor starts when it is pending and its earliest
                        // start date has passed.
                        if (actTemp.PrevAction == Constants.PREV_ACTION_NONE)
                        {
                            if ((actTemp.ExecStatus == Constants.ACTION_STATUS_PENDING) && (actTemp.EarliestStartDate <= DateTime.Now))
                            {
                                StartAction(cenApp, actTemp, actionsDB, project, userName, password, sessionInfo, hdProject, cmProject, execMode);
                            }
                        }
                        else
                        {
                            if (actTemp.ExecStatus == Constants.ACTION_STATUS_PENDING)
                            {
                                // A predecessor that is not in the loaded collection keeps its
                                // successor pending on every pass.
                                if (actions.Exists(actTemp.PrevAction.ToString()))
                                {
                                    // The predecessor's status is read from the same objects that
                                    // StartAction updates. A successor later in key order can
                                    // therefore start in the same pass once its predecessor is
                                    // marked finished, as HelpDesk logging mode does.
                                    if (actions.Item(actTemp.PrevAction.ToString()).ExecStatus == Constants.ACTION_STATUS_FINISHED && actTemp.EarliestStartDate <= DateTime.Now)
                                    {
                                        StartAction(cenApp, actTemp, actionsDB, project, userName, password, sessionInfo, hdProject, cmProject, execMode);
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }


        /// <summary>
        /// Dispatches on the action type to the matching handler and returns that handler's result.
        /// An unlisted type, or a ticket action that already has a ticket ID, returns false without
        /// doing anything.
        /// </summary>
        private bool StartAction(IMqCenApp cenApp, MqAction actTemp, CMqDataStore actionsDB, CMqProject project, string userName, string password, string sessionInfo, string hdProject, string cmProject, string execMode)
        {
            try
            {
                bool ret = false;

                MqUtilsNET.MqEventLog.LogInformation("In StartAction for action #" + actTemp.ActionID + " (Type " + actTemp.ActionType + ")", MqEventLog.EventLogLevel.dbgGeneral);

                switch (actTemp.ActionType)
                {
                    case Constants.ACTION_TYPE_HD_TICKET:
                        // HelpDesk action
                        if (actTemp.TicketID <= 0)
                        {
                            MqHDTicket helpDesk = new MqHDTicket();
                            ret = helpDesk.HandleCreateHelpDeskTicket(cenApp, actTemp, actionsDB, project, userName, password, sessionInfo, hdProject, execMode);
                        }
                        break;
                    case Constants.ACTION_TYPE_CM_TICKET:
                        // Change Management action
                        if (actTemp.TicketID <= 0)
                        {
                            MqCMTicket changeRequest = new MqCMTicket();
                            ret = changeRequest.HandleCreateChangeMgmtTicket(cenApp, actTemp, actionsDB, project, userName, password, sessionInfo, cmProject, execMode);
                        }
                        break;
                    case Constants.ACTION_TYPE_COMMAND:
                        // Command line action
                        MqCommand command = new MqCommand();
                        ret = command.HandleRunCommand(cenApp, project, actTemp, actionsDB, execMode);
                        break;
                    case Constants.ACTION_TYPE_SEND_EMAIL:
                        // Notification action (Email)
                        MqEmail email = new MqEmail();
                        ret = email.HandleSendEmail(cenApp, project, actTemp, actionsDB, execMode);
                        break;
                    case Constants.ACTION_TYPE_CONNECT:
                        MqManual manual = new MqManual();
                        ret = manual.HandleStartManualAction(cenApp, actTemp, actionsDB, project, execMode);
                        break;
                    case Constants.ACTION_TYPE_APPROVAL:
                        MqApproval approval = new MqApproval();
                        ret = approval.HandleStartApprovalAction(cenApp, actTemp, actionsDB, project, execMode);
                        break;
                    case Constants.ACTION_TYPE_ACTIVE_DIRECTORY:
                        MqActiveDirectory ad = new MqActiveDirectory();
                        ret = ad.HandleADTask(cenApp, project, actTemp, actionsDB, execMode);
                        break;
                }
                return (ret);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return (false);
            }
        }

        /// <summary>
        /// Reads the external connection settings from the licence data store. The session path
        /// becomes censession.xml inside the configured folder, or stays empty when no folder is
        /// set. Unlike most methods here, it rethrows errors after logging them.
        /// </summary>
        private void GetConnectionSettings(CMqDataStore licDB, ref string sessionInfo, ref string hdProject, ref string cmProject, ref string userName, ref string password)
        {
            try
            {
                CMqSetting cmqSetting = new MqCenX20.CMqSetting();
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                ADODB.Connection conn = licDB.GetConnection(ref reqType);
                cenSetting setting;

                setting = Constants.SETTING_EXT_VIT_PATH;
                string sessionInfoPath = cmqSetting.GetSettingValue(ref conn, ref setting);
                if (sessionInfoPath != "")
                    sessionInfoPath = Path.Combine(sessionInfoPath, "censession.xml");

                sessionInfo = sessionInfoPath;
                setting = Constants.SETTING_EXT_HD_PROJECT_NAME;
                hdProject = cmqSetting.GetSettingValue(ref conn, ref setting);
                setting = Constants.SETTING_EXT_CM_PROJECT_NAME;
                cmProject = cmqSetting.GetSettingValue(ref conn, ref setting);
                setting = Constants.SETTING_EXT_VIT_USER;
                userName = cmqSetting.GetSettingValue(ref conn, ref setting);
                setting = Constants.SETTING_EXT_VIT_PWD;
                password = cmqSetting.GetSettingValue(ref conn, ref setting);
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// The setting read here picks where job rows live: the value "1" selects tblUser, and any
        /// other value, including empty, selects tblUser_Employment. There is no try block, so
        /// errors surface in the caller's catch. The setting is read again on each call.
        /// </summary>
        private string GetJobTable(IMqCenApp objApp)
        {

            CMqSetting cmqSetting = new MqCenX20.CMqSetting();

            string table = "";

            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            CMqDataStore usersDatastore = MqCenUtils.GetDataStore(objApp.DataStores, cenDataStoreType.cenDSUsers);
            ADODB.Connection conn = usersDatastore.GetConnection(ref reqType);
            cenSetting setting = (cenSetting)319;
            string mode = cmqSetting.GetSettingValue(ref conn, ref setting);
            if (mode == "1")
                table = "tblUser";
            else
                table = "tblUser_Employment";

            return table;
        }

        /// <summary>
        /// Returns the field's value in the row whose nID is iID, as text. The field is read from
        /// the data store that matches the field's table type. A null value, a missing row or any
        /// error gives an empty string.
        /// </summary>
        private string GetValueOfField(int iID, CMqField oField, CMqProject oProject)
        {
            try
            {
                string sRetVal = "";
                string sql = "SELECT [" + oField.FieldName + "] FROM [" + oField.TableName + "] WHERE [nID]=" + iID;
                CMqDataStore ds = MqCenUtils.GetDataStore(oProject.GetAllDataStores(), oField.TableDSType);

                object oRecAffected = null;
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                ADODB.Recordset rsTmp = ds.GetConnection(ref reqType).Execute(sql, out oRecAffected, -1);
                if (!rsTmp.EOF)
                {
                    if (MqCenUtils.IsNullValue(rsTmp.Fields[oField.FieldName]))
                        sRetVal = "";
                    else
                        sRetVal = rsTmp.Fields[oField.FieldName].Value.ToString();
                }
                rsTmp.Close();
                return sRetVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return "";
            }
        }

        #endregion
    }
}
