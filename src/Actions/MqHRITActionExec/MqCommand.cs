/*
 * Runs command actions. The action's command text has its macros resolved, is logged and/or
 * started as a hidden external process depending on the execution mode, and the action is then
 * marked finished and saved. RunCommand splits the line into a program and its arguments and
 * starts the process without waiting for it to end. Finishing the action therefore only records
 * that the process was launched.
 */
#region

using System;
using System.Diagnostics;
using MqCenUtilsNET;
using MqDBTools404;
using MqUtilsNET;
using MqCenX20;
using System.Text.RegularExpressions;


#endregion

namespace MqHRITActionExec
{
    class MqCommand
    {
        public bool HandleRunCommand(IMqCenApp cenApp, CMqProject actionsProject, MqAction actTemp, CMqDataStore actionsDB, string execMode)
        {
            try
            {
                actTemp.ExecStart = DateTime.Now;

                String strCommand = actTemp.Command;

                MqMacroHelper objMacroHelper = new MqMacroHelper();
                strCommand = objMacroHelper.ResolveMacros(strCommand, false, actTemp.ActionID, actionsProject, cenApp);

                // Modes 2 and 3 log the resolved command, and mode 2 does not run it.
                if (Constants.EXEC_MODE_LOGGING.Equals(execMode) || Constants.EXEC_MODE_NORMAL_AND_LOGGING.Equals(execMode))
                {
                    MqLogToFile MqLog = new MqLogToFile(cenApp);
                    MqLog.LogAction("Running Action "+actTemp.ActionID+" in log mode - Command would have been executed: "+strCommand);
                }

                if (!Constants.EXEC_MODE_LOGGING.Equals(execMode))
                    RunCommand(strCommand);
                
                // The action finishes whatever the command itself does. An exception from starting
                // it skips this step and returns false.
                actTemp.ExecStatus = Constants.ACTION_STATUS_FINISHED;
                actTemp.ExecEnd = DateTime.Now;
                return actTemp.Save(actionsDB);
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// This function starts the program of a given command line as a hidden process
        /// </summary>
        public void RunCommand(string commandLine)
        {
            try
            {
                // A line beginning with a double-quoted path takes the quoted text, quotes
                // included, as the program. For example, "C:\a b\x.exe" -v gives the program "C:\a
                // b\x.exe" and the arguments " -v".
                Regex reg = new Regex("\\A\".*?\"", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                Match m = reg.Match(commandLine);

                string exe;
                string args;
                if (m.Success)
                {
                    exe = m.Value;
                    args = commandLine.Replace(exe, string.Empty);
                }
                else
                {
                    // Otherwise the first space splits the line, so "notepad a.txt b" gives
                    // "notepad" and "a.txt b". A line with no space gets empty arguments.
                    string[] commands = commandLine.Split(new char[] { ' ' }, 2);
                    exe = commands[0];

                    if (commands.Length > 1)
                        args = commands[1];
                    else
                        args = string.Empty;
                }
                MqEventLog.LogInformation("Calling exec on file " + exe + " with args " + args);
                Process externalProcess = new Process();
                externalProcess.StartInfo.FileName = exe;
                externalProcess.StartInfo.Arguments = args;
                externalProcess.StartInfo.CreateNoWindow = true;
                externalProcess.StartInfo.UseShellExecute = false;
                externalProcess.StartInfo.RedirectStandardOutput = true;
                externalProcess.StartInfo.CreateNoWindow = true;
                externalProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // EnableRaisingEvents is needed for Exited to fire, and the Exited handler
                // disposes the process once it ends. Output is redirected and read asynchronously,
                // and the method returns as soon as the process has started.
                externalProcess.EnableRaisingEvents = true;
                externalProcess.Exited += (sender, e) => externalProcess.Dispose();
                externalProcess.Start();
                externalProcess.BeginOutputReadLine();

            }
            catch (Exception ex)
            {
                // Rethrows after logging, so HandleRunCommand's catch turns the failure into
                // false.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

    }
}
