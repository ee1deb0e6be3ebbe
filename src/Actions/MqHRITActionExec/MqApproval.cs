/*
 * Moves approval actions through their life. Starting one writes an awaiting-level-1 status and
 * the resolved approver lists onto the action record, and a later update checks whether that
 * record's state has become "Closed". When a closed action is a hiring approval, the code asks
 * whether every hiring approval action of the same employee has finished; if so, it queues the
 * employee's provisioning actions and sets the employee active. The execution mode decides whether
 * the record update runs, is only logged, or both. Record reads come back from GetInfo as XML,
 * which is turned into an ADO recordset, and the public methods log exceptions and return false
 * rather than throw.
 */
#region

using System;
using ADODB;
using MqDBTools404;
using MqGlobal;
using MqUtilsNET;
using MqCenUtilsNET;
using MqCenX20;

#endregion

namespace MqHRITActionExec
{
    partial class MqApproval
    {
        #region Approval specific constants/variables

        /// <summary>
        /// Separator and equality text for the key=value;key=value strings passed to the records
        /// manager's Update. Both are read from Constants when an instance is created.
        /// </summary>
        protected string delimiter = Constants.MULTI_CHOICE_VAL_DELIM;
        protected string equalOp = Constants.REC_MGR_EQUAL_OP;

        #endregion

        #region Private methods

        /// <summary>
        /// This method sets up/ initialzes the various vaiables needed - reads Info
        /// makes the macro replacements, formats the values etc
        /// </summary>
        public bool HandleStartApprovalAction(IMqCenApp cenApp, MqAction actTemp, CMqDataStore actionsDB,
                                              CMqProject actionsProject, string execMode)
        {
            try
            {
                bool blnResult = false;
                bool blnUrlDecode = true;

                int intUpdateRecordID = actTemp.ActionID;
                // The approver fields are requested in level order, so Fields[0], Fields[1] and
                // Fields[2] below hold levels 1, 2 and 3.
                string strFldsToRetrieve = Constants.FLD_ACTIONS_REQ_LVL_1_APPR + delimiter +
                                           Constants.FLD_ACTIONS_REQ_LVL_2_APPR + delimiter +
                                           Constants.FLD_ACTIONS_REQ_LVL_3_APPR;

                actTemp.ExecStart = DateTime.Now;

                IMqRecordsMgr actionsRecordMgr = (IMqRecordsMgr)actionsProject.Record;
                // Base update pairs keyed by the numeric identifiers 21 and 835. With the current
                // constants this builds "21=14;835=1". These pairs are sent even when no approver
                // values are found.
                string strFldsToUpdate = "21" + equalOp + Constants.ACTION_STATUS_AWAITING_LVL_1 + delimiter +
                                         "835" + equalOp + 1;

                string strInfo = actionsRecordMgr.GetInfo(ref intUpdateRecordID, ref strFldsToRetrieve, null, System.Reflection.Missing.Value);

                // An empty reply, or a reply with no row, leaves only the base pairs.
                if (strInfo != "")
                {
                    MqXMLHelper recXMLHelper = new MqXMLHelper();
                    Recordset RSMqAct = recXMLHelper.XMLStringToRecordset(strInfo);



                    if (!RSMqAct.EOF)
                    {
                        MqMacroHelper objMacroHelper = new MqMacroHelper();
                        // Each approver value has null turned into text by IfNull, has its macros
                        // resolved for this action, and is then URL-encoded so that a ";" or "="
                        // inside it cannot split the pair string. blnUrlDecode is true, so Update
                        // decodes the values again. The appended pairs are keyed 836, 837 and 838
                        // for levels 1 to 3.
                        strFldsToUpdate = strFldsToUpdate + delimiter +
                                                                            "836" + equalOp 
                        + MqCenUtils.URLEncode(objMacroHelper.ResolveMacros(MqCenUtils.IfNull(RSMqAct.Fields[0]), false, actTemp.ActionID, actionsProject, cenApp))
                                          + delimiter + "837" + equalOp 
                        + MqCenUtils.URLEncode(objMacroHelper.ResolveMacros(MqCenUtils.IfNull(RSMqAct.Fields[1]), false, actTemp.ActionID, actionsProject, cenApp))                
                        + delimiter + "838" + equalOp 
                        + MqCenUtils.URLEncode(objMacroHelper.ResolveMacros(MqCenUtils.IfNull(RSMqAct.Fields[2]), false, actTemp.ActionID, actionsProject, cenApp));                    
                    }
                }
                bool bRecordUpdated = false;
                // Modes 2 and 3 write the would-be update string to the action log. Only mode 2
                // finishes the action here, because in mode 3 the update below still runs.
                if (Constants.EXEC_MODE_LOGGING.Equals(execMode) || Constants.EXEC_MODE_NORMAL_AND_LOGGING.Equals(execMode))
                {
                    MqLogToFile MqLog = new MqLogToFile(cenApp);
                    MqLog.LogAction("Running Action " + actTemp.ActionID + " in log mode - Approval action would have been updated with " + strFldsToUpdate);
                    // in mode 3 the run below sets the status
                    if (Constants.EXEC_MODE_LOGGING.Equals(execMode))
                    {
                        actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                        actTemp.ExecEnd = DateTime.Now;
                        blnResult = actTemp.Save(actionsDB);
                    }
                }

                // Mode 2 skips the update. Otherwise a successful Update marks the action running
                // and saves it, while a failed Update leaves the result false without saving.
                if (!Constants.EXEC_MODE_LOGGING.Equals(execMode) && actionsRecordMgr.Update(ref strFldsToUpdate, ref intUpdateRecordID, ref blnUrlDecode, false, false, ref bRecordUpdated))
                {
                    actTemp.ExecStatus = Constants.ACTION_STATUS_RUNNING;
                    blnResult = actTemp.Save(actionsDB);
                }
                return blnResult;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// if the action is closed mark it as finished
        /// and save it back
        /// </summary>
        public bool HandleApprovalUpdated(MqAction actTemp, CMqDataStore actionsDB, ref CMqProject project, IMqCenApp cenApp)
        {
            try
            {
                int intUpdateRecordID = actTemp.ActionID;
                // Only the state field is read, and its text is compared with "Closed".
                string strFldsToRetrieve = "nStateID";
                Boolean bRetVal = false;
                Boolean bCheckHiringApprovalStatus = false;

                IMqRecordsMgr verRecordMgr = (IMqRecordsMgr)(project.Record);
                string strInfo = verRecordMgr.GetInfo(ref intUpdateRecordID, ref strFldsToRetrieve, null, System.Reflection.Missing.Value);

                // An empty reply skips all work and returns false.
                if (strInfo != "")
                {
                    MqXMLHelper recXMLHelper = new MqXMLHelper();
                    Recordset RSMqAct = recXMLHelper.XMLStringToRecordset(strInfo);
                    if (!RSMqAct.EOF)
                    {
                        // A closed state finishes the action. In any other state the action is
                        // still saved unchanged, and the save's result becomes the return value.
                        if (MqCenUtils.IfNull(RSMqAct.Fields[0]) == Constants.CONNECT_ACTION_CLOSED_STATE_VALUE)
                        {
                            actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                            actTemp.ExecEnd = DateTime.Now;
                            // Only hiring approval actions trigger the completion check, and the
                            // check runs after the save.
                            bCheckHiringApprovalStatus = (actTemp.EventType == (Int32)actionEventType.hiringApproval);
                        }
                        bRetVal = actTemp.Save(actionsDB);
                        // The check's own result is ignored, so its failures reach only the event
                        // log.
                        if (bCheckHiringApprovalStatus)
                            CheckHiringApprovalStatus(project, actTemp.EmployeeID, cenApp);
    
                    }
                    else
                    {
                        // A reply with no row counts as success, and the action is not saved.
                        bRetVal = true;
                    }
                }

                return bRetVal;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        private Boolean CheckHiringApprovalStatus(CMqProject objProject, Int32 employeeID, IMqCenApp cenApp)
        {
            try
            {
                // The record data store is the one queried both for the employee's hiring approval
                // actions and for their execution rows.
                if (AllHiringApprovalActionsAreComplete(employeeID, MqCenUtilsNET.MqCenUtils.GetDataStore(objProject.GetAllDataStores(), cenDataStoreType.cenDataStoreRecord)))
                {
                    MqEventLog.LogInformation("Adding provisioning actions for " + employeeID + " because all the hiring approval actions are complete");
                    MqHRITActionExec hrit = new MqHRITActionExec();                    
                    // Queues provisioning actions using the data store of type 2048 and the record
                    // data store, then sets the employee active. Neither step runs until every
                    // hiring approval action has finished.
                    hrit.AddActionsToBeExecuted(MqCenUtilsNET.MqCenUtils.GetDataStore(objProject.GetAllDataStores(), (cenDataStoreType)2048), MqCenUtilsNET.MqCenUtils.GetDataStore(objProject.GetAllDataStores(), cenDataStoreType.cenDataStoreRecord), employeeID, actionEventType.provisioning, cenApp);
                    SetEmployeeActive(employeeID, cenApp);
                }
                // True here means no exception occurred, not that provisioning was queued.
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        public Boolean AllHiringApprovalActionsAreComplete(Int32 employeeID, MqDBTools404.CMqDataStore actionsDat)
        {
            try
            {
                // Comma-joined action IDs such as "5,9". An employee with none counts as complete.
                string strHiringActions = GetHiringApprovalActionsForEmp(employeeID, actionsDat, ",");
                if (strHiringActions != "")
                {
                    // Finds execution rows of those actions whose status is not FINISHED (3), so
                    // an empty result means all are finished. Example: IDs 5 and 9 with row 9 at
                    // status 2 return one row, giving false. An action with no execution row is
                    // not found either, so it does not block completion.
                    string strSQL = "SELECT [nActionID] FROM [tblActionExec] WHERE nActionID IN (" + strHiringActions + ") AND [nStatus]<>" + Constants.ACTION_STATUS_FINISHED;            
                    object objChanged = null;                 
                    cenDSConnectionReturnEnum connMode = cenDSConnectionReturnEnum.dsCONNECTION_READONLY;
                    Recordset rs = actionsDat.GetConnection(ref connMode).Execute(strSQL, out objChanged, 0);
                    bool blnComplete = rs.EOF;
                    rs.Close();
                    return blnComplete;
                }
                else return true;
            }
            catch (Exception ex)
            {
                // Errors, including those rethrown by GetHiringApprovalActionsForEmp, are logged
                // and give false, so a failed query counts as not complete.
                MqEventLog.LogError(MqException.Wrap(ex));     
                return false;
            }
        }

        private string GetHiringApprovalActionsForEmp(Int32 employeeID, CMqDataStore actionsDat, String delim)
        {
            try
            {
                string strRetVal = "";
                // Selects the IDs of records with usage type 1 and the hiring approval event type
                // for this employee.
                String strSQL = "SELECT [nID] FROM [tblDts] WHERE [Employee_ID]=" + employeeID + " AND [nUsageType]=1 AND [Event_Type]=" + (Int32)actionEventType.hiringApproval;                
                Object objChanged = null;                
                cenDSConnectionReturnEnum conReturn = cenDSConnectionReturnEnum.dsCONNECTION_READONLY;
                Recordset rs = actionsDat.GetConnection(ref conReturn).Execute(strSQL, out objChanged, 0);
                if (!rs.EOF)
                {
                    // With adClipString, GetString joins the single column of each row and ends
                    // every row, the last one included, with delim. Rows 5 and 9 give "5,9,", and
                    // the trailing delimiter is cut off below to leave "5,9".
                    strRetVal = rs.GetString(StringFormatEnum.adClipString, -1, "", delim, "");
                    if (strRetVal != "" && strRetVal.EndsWith(delim))
                        strRetVal = strRetVal.Substring(0, strRetVal.LastIndexOf(delim));
                }
                rs.Close();
                return strRetVal;
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the caller's catch decides the outcome.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        private static MqDBTools404.CMqDataStore GetDataStore(MqDBTools404.CMqDataStoreCollection dataStoreCollection, int dataStoreType)
        {
            try
            {
                // Looks up a data store by its numeric type key among the collection's parallel
                // item and key arrays.
                return (MqDBTools404.CMqDataStore)GetObjectFromArray((Array)dataStoreCollection.ItemsArray(), (Array)dataStoreCollection.Keys(), dataStoreType);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return null;
            }
        }

        private static object GetObjectFromArray(Array list, Array keys, int key)
        {
            try
            {
                int intKeyIndex = 0;
                // Linear scan: keys and list are paired by position, so the index advances on each
                // non-matching key and the first match wins. No match, or any exception, yields
                // null.
                foreach (int intKey in keys)
                {
                    if (intKey == key)
                    {
                        return list.GetValue(intKeyIndex);
                    }
                    else
                    {
                        ++intKeyIndex;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return null;
            }
        }
        #endregion
    }
}
