/*
 * Queues an email for an action and records the action as finished. The handler requires both a
 * recipient and a sender, then reserves a new mail-queue ID. It resolves macros in the address,
 * subject and body fields and, depending on the exec mode, logs the message, inserts a queue row,
 * or does both. It then stamps the end time and saves the action. AddMailQueueRow performs the
 * insert through an empty ADODB recordset.
 */
using System;
using ADODB;
using VNDBUtils;
using MqCenX20;
using MqUtilsNET;
using MqCenUtilsNET;
using MqDBTools404;

namespace MqHRITActionExec
{
    class MqEmail
    {
        /// <summary>
        /// Returns the result of Save. It returns false when To or From is empty, when no exec row
        /// is found, or when an exception is thrown. EXEC_MODE_LOGGING only logs,
        /// EXEC_MODE_NORMAL_AND_LOGGING logs and queues, and any other mode only queues; all three
        /// mark the action finished.
        /// </summary>
        public bool HandleSendEmail(IMqCenApp cenApp, CMqProject actionsProject, MqAction actTemp, CMqDataStore actionsDB, string execMode)
        {
            // add an email to the email queue to be sent by MailMktg Core
            bool retVal;
            // Passed by ref to GetConnection, which can change it.
            cenDSConnectionReturnEnum conStatus;
            // Reserved before the mode is checked, so GetNewID is called even when only logging.
            int queueID;
            try
            {
                retVal = false;

                // Set before the recipient check, but it is saved only when the check passes.
                actTemp.ExecStart = System.DateTime.Now;

                // open a connection to the project's data store
                conStatus = cenDSConnectionReturnEnum.dbotNewConnection;

                // send the email only if it has a recipient and a sender
                if ((actTemp.EmailTo != "") && (actTemp.EmailFrom != ""))
                {
                    // get a unique ID
                    queueID = MqCenUtils.GetNewID(actionsDB.GetConnection(ref conStatus), Constants.TBL_MAIL_QUEUE, Constants.FLD_ID);

                    // Prior to executing action email, update macro fields first
                    MqMacroHelper macroHelper = new MqMacroHelper();

                    // The non-empty check ran on the unresolved text. The resolved values replace
                    // the originals on actTemp, so later logging, queuing and callers see the
                    // resolved text.
                    actTemp.EmailTo = macroHelper.ResolveMacros(actTemp.EmailTo, false, actTemp.ActionID, actionsProject, cenApp);
                    actTemp.EmailFrom = macroHelper.ResolveMacros(actTemp.EmailFrom, false, actTemp.ActionID, actionsProject, cenApp);
                    actTemp.EmailCc = macroHelper.ResolveMacros(actTemp.EmailCc, false, actTemp.ActionID, actionsProject, cenApp);
                    actTemp.EmailSubject = macroHelper.ResolveMacros(actTemp.EmailSubject, false, actTemp.ActionID, actionsProject, cenApp);
                    actTemp.EmailBody = macroHelper.ResolveMacros(actTemp.EmailBody, false, actTemp.ActionID, actionsProject, cenApp);


                    //if we're in 'Log Mode' then just log our actions
                    if (execMode == Constants.EXEC_MODE_LOGGING || execMode == Constants.EXEC_MODE_NORMAL_AND_LOGGING)
                    {
                        // Log output is built from the already-resolved fields.
                        MqLogToFile actionLogger = new MqLogToFile(cenApp);
                        actionLogger.LogAction("Running Action " + actTemp.ActionID + " in log mode - Email would have been sent to " + actTemp.EmailTo + " from " + actTemp.EmailFrom + " with subject: " + actTemp.EmailSubject + "; and body: " + actTemp.EmailBody);
                    }

                    //if we're in executing mod, then execute the action
                    if (execMode != Constants.EXEC_MODE_LOGGING)
                    {
                        // write a record into the email queue table
                        AddMailQueueRow(queueID, actTemp.EmailFrom, actTemp.EmailTo, actTemp.EmailCc, actTemp.EmailSubject, actTemp.EmailBody, "" /* attachments */, actTemp.EmailBodyIsHTML, "" /* replyTo */, 0 /* messageID */, false /* requireReceipt */, actionsDB);
                    }

                    // mark the action as complete
                    actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                    // Reached in every mode once the check passes, so a logging-only run also ends
                    // as finished.
                    actTemp.ExecEnd = System.DateTime.Now;
                    retVal = actTemp.Save(actionsDB);
                    
                }
                else
                {
                    // Save is not called here, so the exec row keeps its earlier status and the
                    // handler returns false.
                    MqEventLog.LogWarning("There must be both a recipient and a sender for the email (Action ID: " + actTemp.ActionID + ")");
                }
                return retVal;
            }
            catch (System.Exception ex)
            {
                // Errors from the connection, macro resolution, insert or Save are logged and
                // turned into false.
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Opens a recordset on the mail queue table with WHERE 0=1, which returns the column
        /// layout and no rows. It then adds one record from two parallel arrays, one of column
        /// names and one of values.
        /// </summary>
        private void AddMailQueueRow(int id, string from, string recipients, string cc, string subject, string bodyText, string attachments, bool htmlBody, string replyTo, int messageID, bool requireReceipt, CMqDataStore actionsDat)
        {
            // The flags are stored as integers: htmlBody true gives 1 and false gives 0, and
            // requireReceipt is converted the same way.
            int intHTMLBody = 0;
            if (htmlBody == true)
                intHTMLBody = 1;

            int intReqReceipt = 0;
            if (requireReceipt == true)
                intReqReceipt = 1;

            Recordset oRecordset = new Recordset();
            cenDSConnectionReturnEnum lStat = cenDSConnectionReturnEnum.dbotNewConnection;
            oRecordset.Open("SELECT * FROM " + MqCenUtils.BracketString(Constants.TBL_MAIL_QUEUE) + " WHERE 0=1", actionsDat.GetConnection(ref lStat), CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, (int)CommandTypeEnum.adCmdText);
            // The two arrays must stay aligned, because valueArray[i] is written to the column
            // named in fieldArray[i]. Adding a column means growing both from 11 and filling the
            // same index in each.
            object[] fieldArray = new object[11];
            object[] valueArray = new object[11];
            fieldArray[0] = Constants.FLD_ID;
            fieldArray[1] = Constants.FLD_FROM;
            fieldArray[2] = Constants.FLD_RECIPIENTS;
            fieldArray[3] = Constants.FLD_CC;
            fieldArray[4] = Constants.FLD_SUBJECT;
            fieldArray[5] = Constants.FLD_BODY_TEXT;
            fieldArray[6] = Constants.FLD_mATTACHMENTS;
            fieldArray[7] = Constants.FLD_HTML_BODY;
            fieldArray[8] = Constants.FLD_REPLY_TO;
            fieldArray[9] = Constants.FLD_MESSAGE_ID;
            fieldArray[10] = Constants.FLD_REQUIRE_RECEIPT;
            valueArray[0] = id;
            valueArray[1] = from;
            valueArray[2] = recipients;
            valueArray[3] = cc;
            valueArray[4] = subject;
            valueArray[5] = bodyText;
            valueArray[6] = attachments;
            valueArray[7] = intHTMLBody;
            valueArray[8] = replyTo;
            valueArray[9] = messageID;
            valueArray[10] = intReqReceipt;
            // Passing field and value lists to AddNew writes the new record at once, so Close
            // needs no separate Update call.
            oRecordset.AddNew(fieldArray, valueArray);
            oRecordset.Close();
        }
    }
}
