/*
 * Drives a manual action through a linked record. The start step writes new field values into the
 * record whose ID equals the action ID, and a later check closes the action once that record
 * reaches the closed state. HandleStartManualAction reads the record's Comments and Summary and
 * appends them to a fixed semicolon-separated field=value string. It then resolves macros, logs
 * the string in the logging modes and, outside log-only mode, updates the record and marks the
 * action Waiting. HandleActionUpdated reads the record's nStateID and saves the action as Closed
 * when it matches the closed-state constant.
 */
using System;
using System.IO;
using System.Reflection;
namespace MqHRITActionExec
{
    public class MqManual
    {

        protected string delimiter = ";";
        protected string equalOp = "=";

        public bool HandleStartManualAction(MqCenX20.IMqCenApp cenApp, MqAction actTemp, MqDBTools404.CMqDataStore actionsDB,
            MqCenX20.CMqProject actionsProject, string execMode)
        {
            bool retValue, urlDecode;
            int setRecordID = 0;
            string toRecordInfo, fromRecordInfo;
            MqXMLHelper xmlHelper;
            ADODB.Recordset fromRecord;
            bool updateFlag;
            MqCenX20.IMqRecordsMgr recordsMgr;
            string getRecordInfo;
            MqMacroHelper mqMacroHelper;
            try
            {
                retValue = false;
                urlDecode = false;
                // The record ID is the action ID, passed by ref to both GetInfo and Update.
                setRecordID = actTemp.ActionID;
                getRecordInfo = "Comments;Summary";
                actTemp.ExecStart = DateTime.Now;
                recordsMgr = (MqCenX20.IMqRecordsMgr)actionsProject.Record;

                // These fixed field updates are written on every start, and the extra fields are
                // appended below.
                toRecordInfo = "21=5;835=1";
                // GetInfo returns the requested fields as an XML recordset string; an empty result
                // leaves only the fixed fields and skips macro resolution.
                fromRecordInfo = recordsMgr.GetInfo(ref setRecordID, ref getRecordInfo);
                if (fromRecordInfo != "")
                {
                    xmlHelper = new MqXMLHelper();
                    fromRecord = xmlHelper.XMLStringToRecordset(fromRecordInfo);
                    if (!fromRecord.EOF)
                    {
                        // Fields come back in the order requested, so index 0 is Comments and
                        // index 1 is Summary.
                        toRecordInfo = toRecordInfo + ";627=" + MqCenUtilsNET.MqCenUtils.IfNull(fromRecord.Fields[0]) +
                            ";862=" + MqCenUtilsNET.MqCenUtils.IfNull(fromRecord.Fields[1]);
                        mqMacroHelper = new MqMacroHelper();
                        // Macros are resolved after the copied text is added, so macros inside the
                        // comments and summary are resolved too.
                        toRecordInfo = mqMacroHelper.ResolveMacros(toRecordInfo, false, actTemp.ActionID, actionsProject, cenApp);
                    }
                }
                updateFlag = false;
                if (execMode == Constants.EXEC_MODE_LOGGING || execMode == Constants.EXEC_MODE_NORMAL_AND_LOGGING)
                {
                    MqUtilsNET.MqEventLog.LogInformation("Calling log to file" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ActionExecLogs\\");

                    MqLogToFile mqLogToFile = new MqLogToFile(cenApp);
                    mqLogToFile.LogAction("Running Action " + actTemp.ActionID + " in log mode - Connect Action would have been updated with " + toRecordInfo);

                    // in mode 3 the run below sets the status
                    if (execMode == Constants.EXEC_MODE_LOGGING)
                    {
                        // Log-only mode makes no record update, so the action is closed right
                        // away.
                        actTemp.ExecStatus = (int)MqAction.Status.Closed;
                        actTemp.ExecEnd = DateTime.Now;
                        retValue = actTemp.Save(actionsDB);
                    }
                }
                if (execMode != Constants.EXEC_MODE_LOGGING)
                {
                    // Change the Connection action to In Progress
                    if (recordsMgr.Update(ref toRecordInfo, ref setRecordID, ref urlDecode, false, false, ref updateFlag))
                    {
                        // The action waits rather than closing, and HandleActionUpdated closes it
                        // later once the record's state changes. If Update returns false, nothing
                        // is saved and the method returns false.
                        actTemp.ExecStatus = (int)MqAction.Status.Waiting;
                        retValue = actTemp.Save(actionsDB);
                    }
                }
                return retValue;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(MqUtilsNET.MqException.Wrap(ex));
                return false;
            }
        }


        /// <summary>
        /// Returns true when the action was closed and saved or when there is nothing to do yet.
        /// Returns false when GetInfo returns nothing, the save fails or an exception occurs.
        /// </summary>
        public bool HandleActionUpdated(MqAction actTemp, MqDBTools404.CMqDataStore actionsDB, ref MqCenX20.CMqProject project)
        {
            try
            {
                MqUtilsNET.MqEventLog.LogInformation("In HandleActionUpdated for " + actTemp.ActionID, MqUtilsNET.MqEventLog.EventLogLevel.c_MqEventLogLevel_Verbose);
                int recordID = actTemp.ActionID;
                string getField = "nStateID";
                bool retValue = false;
                MqCenX20.IMqRecordsMgr recordsMgr = (MqCenX20.IMqRecordsMgr)project.Record;

                string recordInfo = recordsMgr.GetInfo(ref recordID, ref getField);
                MqUtilsNET.MqEventLog.LogInformation("recordInfo=" + recordInfo, MqUtilsNET.MqEventLog.EventLogLevel.c_MqEventLogLevel_Verbose);
                if (recordInfo != "")
                {
                    MqXMLHelper xmlHelper = new MqXMLHelper();
                    ADODB.Recordset recInfo = xmlHelper.XMLStringToRecordset(recordInfo);
                    if (!recInfo.EOF)
                    {
                        MqUtilsNET.MqEventLog.LogInformation("MqCenUtils.IfNull(recInfo.Fields[0]=" + MqCenUtilsNET.MqCenUtils.IfNull(recInfo.Fields[0]), MqUtilsNET.MqEventLog.EventLogLevel.c_MqEventLogLevel_Verbose);
                        // The state is compared as text against the closed-state constant.
                        if (MqCenUtilsNET.MqCenUtils.IfNull(recInfo.Fields[0]) == Constants.CONNECT_ACTION_CLOSED_STATE_VALUE)
                        {
                            actTemp.ExecStatus = (int)MqAction.Status.Closed;
                            actTemp.ExecEnd = DateTime.Now;
                            retValue = actTemp.Save(actionsDB);
                        }
                        else
                        {
                            // The record is not yet closed, so the action is left unchanged for a
                            // later call.
                            retValue = true;
                        }
                    }
                    else
                    {
                        // something is wrong with the recordset, do nothing
                        retValue = true;
                    }
                }
                return retValue;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(MqUtilsNET.MqException.Wrap(ex));
                return false;
            }
        }
    }
}
