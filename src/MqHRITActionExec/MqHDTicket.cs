using System;

using ADODB;

using MqCenUtilsNET;
using MqDBTools404;
using MqUtilsNET;
using MqWebAdapter;

namespace MqHRITActionExec
{
    /// <summary>
    /// Creates HelpDesk tickets for actions and keeps the action's state in step with its ticket.
    /// </summary>
    public class MqHDTicket
    {
        /// <summary>
        /// Handles the request to create a new HelpDesk ticket.
        /// </summary>
        /// <param name="actTemp">Temporary action object populated with data from the database.</param>
        /// <param name="actionsDB">Datastore pointing to the actions database.</param>
        /// <param name="userName">The username, used for HelpDesk portal login.</param>
        /// <param name="password">The password, used for HelpDesk portal login.</param>
        /// <param name="sessionInfo">XML file to store the session information.</param>
        /// <param name="project">HelpDesk project name.</param>
        /// <returns>boolean indicating the success or failure of creating the HelpDesk ticket.</returns>
        public bool HandleCreateHelpDeskTicket(MqCenX20.IMqCenApp cenApp, MqAction actTemp, CMqDataStore actionsDB, MqCenX20.CMqProject actionsProject, string userName, string password, string sessionInfo, string project, string execMode)
        {
            IMqRecordsMgr helpDesk;
            string values;
            int ticketID;
            bool ret;
            
            try
            {
                helpDesk = new MqRecordsMgr();
                values = actTemp.TicketDefaultValues;


                ret = false;
                

                // The start time is set before the settings are checked, but it is stored only if
                // one of the Save calls below runs.
                actTemp.ExecStart = System.DateTime.Now;
                // User name, session file and project must all be set. The password may be empty.
                if ((userName != "") && (sessionInfo != "") && (project != ""))
                {
                    
                    MqMacroHelper macroHelper = new MqMacroHelper();
                    values = macroHelper.ResolveMacros(values, false, actTemp.ActionID, actionsProject, cenApp);

                    // Both logging modes write what would be sent. Only logging-only mode finishes
                    // the action here, because the other mode sets the status through the real
                    // creation below.
                    if (execMode == Constants.EXEC_MODE_LOGGING || execMode == Constants.EXEC_MODE_NORMAL_AND_LOGGING)
                    {
                        MqLogToFile logger = new MqLogToFile(cenApp);
                        logger.LogAction("Running Action " + actTemp.ActionID + " in log mode - Ticket would have been created in " + project + " with " + values);
                        // in mode 3 the run below sets the status
                        if (execMode == Constants.EXEC_MODE_LOGGING)
                        {
                            // In logging-only mode the action is marked finished without a ticket,
                            // so later actions chained to it can start.
                            actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                            actTemp.ExecEnd = System.DateTime.Now;
                            ret = actTemp.Save(actionsDB);
                        }
                    }

                    // This runs in every mode except logging-only.
                    if (execMode != Constants.EXEC_MODE_LOGGING)
                    {
                        // Add the ticket
                        ticketID = helpDesk.Add(values, project, userName, password);

                        // A ticket ID of 0 or less is a failure. The status stays pending, so a
                        // later pass will try to create the ticket again.
                        if (ticketID > 0)
                        {
                            MqUtilsNET.MqEventLog.LogInformation("New HelpDesk ticket created with ID #" + ticketID);
                            // Running with a ticket ID is what makes UpdateActiveActions poll this
                            // ticket later.
                            actTemp.ExecStatus = Constants.ACTION_STATUS_RUNNING;
                            actTemp.TicketID = ticketID;
                            ret = actTemp.Save(actionsDB);
                        }
                        else
                            MqUtilsNET.MqEventLog.LogWarning("Unable to create HelpDesk ticket with " + values);
                    }
                }
                else
                    MqUtilsNET.MqEventLog.LogWarning("Unable to create the HelpDesk ticket, either the session, project or user setting isn't set");
                // Returns false when settings are missing, creation fails, or the save fails.
                return (ret);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(MqException.Wrap(ex));
                return (false);
            }
        }

        /// <summary>
        /// Handles the request to update the parameters of a HelpDesk ticket.
        /// </summary>
        /// <param name="actTemp">Temporary action object populated with data from the database.</param>
        /// <param name="actionsDB">Datastore pointing to the actions database.</param>
        /// <param name="userName">The username, used for HelpDesk portal login.</param>
        /// <param name="password">The password, used for HelpDesk portal login.</param>
        /// <param name="sessionInfo">XML file to store the session information.</param>
        /// <param name="project">HelpDesk project name.</param>
        /// <returns>boolean indicating the success or failure of updating the HelpDesk ticket.</returns>
        public bool HandleUpdateHelpDeskTicket(MqAction actTemp, CMqDataStore actionsDB, string userName, string password, string sessionInfo, string project)
        {
            try
            {
                IMqRecordsMgr helpDesk = new MqRecordsMgr();
                int ticketID = actTemp.TicketID;
                string requestFields;
                string requestString;
                bool recordUpdated = false;
                bool ret = false;

                // Fields[0] and Fields[1] below are read as state and user, matching the first two
                // names in this list. Keep the order if the list changes.
                requestFields = "nStateID;nUserID;dLastUpdateDate;dUpdateTime";
                if ((userName != "") && (sessionInfo != "") && (project != ""))
                {
                    string ticket = helpDesk.GetInfo(ticketID, requestFields, project, userName, password);
                    // An empty reply leaves ret false and saves nothing.
                    if (ticket != "")
                    {
                        MqXMLHelper xmlHelper = new MqXMLHelper();
                        Recordset issue;
                        issue = xmlHelper.XMLStringToRecordset(ticket);

                        if (!issue.EOF)
                        {
                            if (actTemp.TicketState != MqCenUtilsNET.MqCenUtils.IfNull(issue.Fields[0]))
                            {
                                actTemp.TicketState = MqCenUtilsNET.MqCenUtils.IfNull(issue.Fields[0]);
                                recordUpdated = true;
                            }

                            if (actTemp.TicketOwner != MqCenUtilsNET.MqCenUtils.IfNull(issue.Fields[1]))
                            {
                                actTemp.TicketOwner = MqCenUtilsNET.MqCenUtils.IfNull(issue.Fields[1]);
                                recordUpdated = true;
                            }
                        }
                        issue.Close();
                        // The action is saved only when the state or owner changed. An unchanged
                        // ticket still counts as success.
                        if (recordUpdated)
                        {
                            // A ticket reaching the closed state finishes the action, which lets
                            // the actions chained after it start.
                            if (actTemp.TicketState == Constants.HD_CLOSED_STATE_VALUE)
                            {
                                actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                                actTemp.ExecEnd = System.DateTime.Now;
                            }
                            ret = actTemp.Save(actionsDB);
                        }
                        else
                            ret = true;
                    }
                }
                else
                    MqUtilsNET.MqEventLog.LogWarning("Unable to update the HelpDesk ticket, either the session, project or user setting isn't set");
                return (ret);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(MqException.Wrap(ex));
                return (false);
            }
        }
    }
}
