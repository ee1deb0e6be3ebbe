/*
 * Runs one processing pass over an actions project and provides the SQL helpers for it.
 * PerformActions picks the project's record, users and type-2048 data stores and reads the
 * connection settings. It then runs the termination check, loads the action collection, updates
 * the active actions and starts the next ones, in that order. The helpers build text SQL against
 * tblDts, tblActionExec and tblUser. They carry action and resource IDs between steps as
 * comma-separated strings from GetIDs. Helpers that receive cenApp rather than a store look the
 * store up in cenApp.DataStores.
 */
using System;
using System.Runtime.InteropServices;

using ADODB;

using MqCenUtilsNET;
using MqCenX20;
using MqDBTools404;
using MqUtilsNET;


namespace MqHRITActionExec
{
    public partial class MqHRITActionExec
    {
        #region Methods

        /// <summary>
        /// Runs one cycle on the actions project: ended jobs, running actions, then the actions that are due.
        /// </summary>
        [ComVisible(true)]
        public void PerformActions(CMqProject project, IMqCenApp cenApp)
        {
            try
            {
                MqUtilsNET.MqEventLog.LogInformation("In PerformActions", MqEventLog.EventLogLevel.dbgGeneral);

                CMqDataStoreCollection dataStores = project.GetAllDataStores();
                CMqDataStore actionsDB = MqCenUtils.GetDataStore(dataStores, cenDataStoreType.cenDataStoreRecord);
                // Type 2048 is the same store that SetResourceStatus updates through
                // cenApp.DataStores.
                CMqDataStore resourcesDB = MqCenUtils.GetDataStore(dataStores, (cenDataStoreType)2048);
                CMqDataStore usersDB = MqCenUtils.GetDataStore(dataStores, cenDataStoreType.cenDSUsers);

                string sessionInfo = "", hdProject = "", cmProject = "", userName = "", password = "";
                // The five strings start empty and are filled through ref; all five are passed on
                // to both action steps.
                GetConnectionSettings(usersDB, ref sessionInfo, ref hdProject, ref cmProject, ref userName, ref password);

                // This runs before actions.Load, so any rows it writes to the actions store are
                // already there when the collection is read.
                CheckForNewlyTerminatedEmployees(cenApp, resourcesDB, actionsDB, usersDB);

                MqActionCol actions = new MqActionCol();
                actions.Load(actionsDB, usersDB);
                UpdateActiveActions(actions, actionsDB, project, userName, password, sessionInfo, hdProject, cmProject, cenApp);
                StartNextActions(cenApp, actions, actionsDB, project, userName, password, sessionInfo, hdProject, cmProject);
            }
            catch (Exception ex)
            {
                // Any exception from any step is wrapped and logged, not rethrown. A failure ends
                // this pass with the remaining steps skipped, and the COM caller sees no error.
                MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Runs text SQL on the store's ADODB connection and discards the affected-row count. For
        /// INSERT and UPDATE callers ignore the returned recordset.
        /// </summary>
        private Recordset Execute(CMqDataStore dataStore, string sql)
        {
            object recAffected = null;
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            return dataStore.GetConnection(ref reqType).Execute(sql, out recAffected, (int)CommandTypeEnum.adCmdText);
        }

        // the nIDs of a query, comma separated
        private string GetIDs(CMqDataStore dataStore, string sql)
        {
            Recordset rs = Execute(dataStore, sql);
            if (rs.EOF)
                return "";
            // adClipString puts the row delimiter "," after every row of the single column, and
            // TrimEnd drops the trailing one. For example, rows 5 and 9 give "5,9," and then
            // "5,9".
            return rs.GetString(StringFormatEnum.adClipString, -1, "", ",", "").TrimEnd(',');
        }

        private string GetActionIDs(int employeeID, actionEventType type, CMqDataStore actionsDat)
        {
            // Only rows with nUsageType=1 count. The event type goes into the SQL as its integer
            // value.
            return GetIDs(actionsDat, "SELECT [nID] FROM [tblDts] WHERE [Employee_ID]=" + employeeID + " AND [nUsageType]=1 AND [Event_Type]=" + (int)type);
        }

        private string GetActionIDsByResource(int resourceID, int resourceStatus, actionEventType type, CMqDataStore resourcesDat, CMqDataStore actionsDat)
        {
            // Same as GetActionIDs but keyed on Related_Resource. The resourcesDat argument takes
            // no part in the query.
            return GetIDs(actionsDat, "SELECT [nID] FROM [tblDts] WHERE [Related_Resource]=" + resourceID + " AND [nUsageType]=1 AND [Event_Type]=" + (int)type);
        }

        // a pending row in tblActionExec for each action that has none
        private void AddActionsToExecTable(CMqDataStore actionsDat, string actionIDs, CMqDataStore usersDS)
        {
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            // The connection is fetched once, for GetNewID.
            Connection conn = actionsDat.GetConnection(ref reqType);
            // actionIDs is a comma list as GetIDs returns it, and each piece goes into the SQL
            // unquoted.
            foreach (string actionID in actionIDs.Split(','))
            {
                // Only actions without an exec row get one, so repeating the call with the same
                // IDs adds no duplicates.
                if (Execute(actionsDat, "SELECT [nID] FROM [tblActionExec] WHERE [nActionID]=" + actionID).EOF)
                {
                    int execID = MqCenUtils.GetNewID(conn, "tblActionExec", "nID");
                    Execute(actionsDat, "INSERT INTO [tblActionExec] ([nID], [nActionID], [nStatus]) VALUES (" + execID + ", " + actionID + ", " + Constants.ACTION_STATUS_PENDING + ")");
                }
            }
        }

        private void SetResourceStatus(int resourceID, int status, IMqCenApp cenApp)
        {
            // The store comes from the app's data stores, not from a project's.
            CMqDataStore resourcesDat = MqCenUtils.GetDataStore(cenApp.DataStores, (cenDataStoreType)2048);
            Execute(resourcesDat, "UPDATE [tblDts] SET [" + Constants.FLD_ASSETS_PROV_STATUS + "]=" + status + " WHERE [nID]=" + resourceID);
        }

        private bool EmployeeHasActiveJobs(int employeeID, CMqDataStore usersDB, IMqCenApp cenApp)
        {
            // Passing employeeID as prop with "nID" repeats the first condition. The query
            // therefore only asks whether the employee has any job row that is not terminated.
            return EmployeeHasOtherJobsSameRole(employeeID, employeeID, "nID", usersDB, cenApp);
        }

        private bool EmployeeHasOtherJobsSameRole(int employeeID, int prop, string propName, CMqDataStore usersDB, IMqCenApp cenApp)
        {
            // A NULL Employment_Status counts as not terminated. For example, (7, 3, "Role_ID")
            // finds rows with nID=7 and Role_ID=3 that are not terminated.
            string sql = "SELECT [nID] FROM [" + GetJobTable(cenApp) + "] WHERE [nID]=" + employeeID + " AND [" + propName + "]=" + prop +
                         " AND ([Employment_Status] <> " + Constants.EMP_STATUS_TERMINATED + " OR [Employment_Status] IS NULL)";
            return !Execute(usersDB, sql).EOF;
        }

        // queues the deprovisioning actions of the employee's provisioned resources that the job gave
        private void TerminateJobResources(CMqDataStore resourcesDat, CMqDataStore actionsDat, int employeeID, int jobPosition, IMqCenApp cenApp)
        {
            // Selects the employee's resources for this role that are currently in the provisioned
            // status.
            Recordset rs = Execute(resourcesDat, "SELECT [nID], [" + Constants.FLD_ASSETS_PROV_STATUS + "] FROM [tblDts] WHERE [" + Constants.FLD_OWNER + "]=" + employeeID +
                                                 " AND [Role_ID]=" + jobPosition + " AND [" + Constants.FLD_ASSETS_PROV_STATUS + "]=" + Constants.RES_STATUS_PROVISIONED);
            while (!rs.EOF)
            {
                // IfNullL turns a NULL ID or status into 0 before each resource is passed on with
                // the deprovisioning event.
                AddActionsToBeExecutedByResource(resourcesDat, actionsDat, MqCenUtils.IfNullL(rs.Fields[0]), MqCenUtils.IfNullL(rs.Fields[1]), actionEventType.deprovisioning, cenApp);
                rs.MoveNext();
            }
        }

        private void SetEmployeeTerminated(int employeeID, IMqCenApp cenApp)
        {
            CMqDataStore usersDB = MqCenUtils.GetDataStore(cenApp.DataStores, cenDataStoreType.cenDSUsers);
            Execute(usersDB, "UPDATE [tblUser] SET [Employment_Status]=" + Constants.EMP_STATUS_TERMINATED + " WHERE [nID]=" + employeeID);
        }

        // the provisioned resources that the employee's queued actions of the event are for take the event's status
        private void SetResourceProvisionedStatus(IMqCenApp cenApp, CMqDataStore resourcesDat, CMqDataStore actionsDat, actionEventType type, int employeeID)
        {
            // Every event type other than deprovisioning maps to the provisioned status.
            int status = (type == actionEventType.deprovisioning) ? Constants.RES_STATUS_DEPROVISIONING : Constants.RES_STATUS_PROVISIONED;
            // The inner join limits this to actions that already have an exec row.
            // "Related_Resource > 0" drops actions with no resource, and DISTINCT lists each
            // resource once.
            string resourceIDs = GetIDs(actionsDat, "SELECT DISTINCT [Related_Resource] FROM [tblDts] INNER JOIN [tblActionExec] ON [tblActionExec].[nActionID]=[tblDts].[nID]" +
                                                    " WHERE [Employee_ID]=" + employeeID + " AND [nUsageType]=1 AND [Event_Type]=" + (int)type + " AND [Related_Resource] > 0");
            // The update is skipped for an empty list, since "IN ()" is not valid SQL. The last
            // condition leaves resources in any status other than provisioned unchanged.
            if (resourceIDs != "")
                Execute(resourcesDat, "UPDATE [tblDts] SET [" + Constants.FLD_ASSETS_PROV_STATUS + "]=" + status + " WHERE [nID] IN (" + resourceIDs + ") AND [" +
                                      Constants.FLD_ASSETS_PROV_STATUS + "]=" + Constants.RES_STATUS_PROVISIONED);
        }

        #endregion
    }
}
