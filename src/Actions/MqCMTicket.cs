using System;
using VNDBUtils;
using ADODB;
using MqWebAdapter;
using IMqRecordsMgr = MqWebAdapter.IMqRecordsMgr;
using MqCenX20;
using MqUtilsNET;
using MqCenUtilsNET;
using MqDBTools404;

namespace MqHRITActionExec
{
    /// <summary>
    /// Creates change management tickets for actions, then polls them to carry ticket state and
    /// owner back into the action's execution row.
    /// </summary>
    public class MqCMTicket
    {
        /// <summary>
        /// Returns true only when the execution row was saved. Missing settings, a failed ticket
        /// add or any exception all give false.
        /// </summary>
        public bool HandleCreateChangeMgmtTicket(IMqCenApp cenApp, MqAction actTemp, CMqDataStore actionsDB, CMqProject actionsProject, string userName, string password, string sessionInfo, string project, string execMode)
        {
            IMqRecordsMgr ticketsMgr;
            string ticketDefValues;
            bool retVal;
            int ticketID;
            try
            {
                // create a records manager for the Change Management project
                ticketsMgr = new MqRecordsMgr();
                ticketDefValues = actTemp.TicketDefaultValues;
                retVal = false;

                // Start time is set even if the checks below fail. It reaches the database only
                // through a later Save.
                actTemp.ExecStart = System.DateTime.Now;

                // User name, session and project must all be non-empty. Otherwise no ticket is
                // made and false is returned.
                if ((userName != "") && (sessionInfo != "") && (project != ""))
                {
                    //Before executing task, update macro fields first 
                    MqMacroHelper macroHelper = new MqMacroHelper();
                    // Macros are resolved before logging so the log shows the values the ticket
                    // would receive.
                    ticketDefValues = macroHelper.ResolveMacros(ticketDefValues, false, actTemp.ActionID, actionsProject, cenApp);

                    //if in logging or testing mode then log the action to the action log
                    if (execMode == Constants.EXEC_MODE_LOGGING || execMode == Constants.EXEC_MODE_NORMAL_AND_LOGGING)
                    {
                        MqLogToFile actionLogger = new MqLogToFile(cenApp);
                        // In normal-and-logging mode this line is written and the real ticket is
                        // still created below.
                        actionLogger.LogAction("Running Action " + actTemp.ActionID + " in log mode - Change Requests would have been created in " + project + " with " + ticketDefValues);
                        // in mode 3 the run below sets the status
                        if (execMode == Constants.EXEC_MODE_LOGGING)
                        {
                            // Pure log mode marks the action finished at once, since no ticket
                            // will exist to close it.
                            actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                            actTemp.ExecEnd = System.DateTime.Now;
                            retVal = actTemp.Save(actionsDB);
                        }
                    }

                    // Every mode except pure logging creates the ticket. An ID of zero or less
                    // counts as failure: the action is not saved and keeps its previous status.
                    if (execMode != Constants.EXEC_MODE_LOGGING)
                    {
                        // create a new record in the Change Management tickets table using the Change Management default values
                        ticketID = ticketsMgr.Add(ticketDefValues, project, userName, password);

                        // save the ticket id into the action record and mark it as pending
                        if (ticketID > 0)
                        {
                            // log in event log
                            MqEventLog.LogInformation("New Change Management ticket created with ID #" + ticketID);

                            // The action stays running until the update handler reads the closed
                            // state back from the ticket.
                            actTemp.ExecStatus = Constants.ACTION_STATUS_RUNNING;
                            actTemp.TicketID = ticketID;
                            retVal = actTemp.Save(actionsDB);
                        }
                        else
                        {
                            // log error in event log
                            MqEventLog.LogWarning("Unable to create Change Management ticket with " + ticketDefValues);
                        }
                    }
                }
                else
                {
                    MqEventLog.LogWarning("Unable to create the Change Management ticket, either the session, project or user setting isn't set");
                }
                return retVal;
            }
            catch (System.Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Saves only when the ticket's state or owner differs from the stored values, and returns
        /// true when nothing changed.
        /// </summary>
        public bool HandleUpdateChangeMgmtTicket(MqAction actTemp, CMqDataStore actionsDB, string userName, string password, string sessionInfo, string project)
        {
            try
            {
                // create a records manager for the Change Management project
                IMqRecordsMgr ticketsMgr = new MqRecordsMgr();
                int ticketID = actTemp.TicketID;
                // The first two fields are read by position below as state and owner, so their
                // order must not change. The date fields are fetched but never compared.
                string fieldList = "nStateID;nUserID;dLastUpdateDate;dUpdateTime";
                bool hasChanged = false;
                bool retVal = false;

                if ((userName != "") && (sessionInfo != "") && (project != ""))
                {
                    // get the current info for the Change Management ticket
                    string info = ticketsMgr.GetInfo(ticketID, fieldList, project, userName, password);
                    // An empty reply leaves retVal false, so an unreadable ticket counts as a
                    // failure, not as no change.
                    if (info != "")
                    {
                        // convert result into a recordset
                        MqXMLHelper mqXML = new MqXMLHelper();
                        Recordset rs = mqXML.XMLStringToRecordset(info);
                        if (!rs.EOF)
                        {
                            // compare against stored values
                            if (actTemp.TicketState != MqCenUtils.IfNull(rs.Fields[0]))
                            {
                                // Values are compared and stored as strings, so TicketState holds
                                // the state ID as text.
                                actTemp.TicketState = MqCenUtils.IfNull(rs.Fields[0]);
                                hasChanged = true;
                            }
                            if (actTemp.TicketOwner != MqCenUtils.IfNull(rs.Fields[1]))
                            {
                                actTemp.TicketOwner = MqCenUtils.IfNull(rs.Fields[1]);
                                hasChanged = true;
                            }
                        }
                        // The recordset is closed even when empty. The change check then finds
                        // nothing changed and returns true.
                        rs.Close();

                        // update the action if something has changed
                        if (hasChanged)
                        {
                            // if the Change Management state is closed, mark the action as complete
                            if (actTemp.TicketState == Constants.CM_CLOSED_STATE_VALUE)
                            {
                                // Only reaching the closed state finishes the action. An owner
                                // change alone is just saved.
                                actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                                actTemp.ExecEnd = System.DateTime.Now;
                            }

                            // save the action
                            retVal = actTemp.Save(actionsDB);
                        }
                        else
                        {
                            // nothing has changed but that's not an error
                            retVal = true;
                        }
                    }
                }
                else
                {
                    MqEventLog.LogWarning("Unable to update the Change Management ticket, either the session, project or user setting isn't set");
                }
                return retVal;
            }
            catch (System.Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }
    }
}
