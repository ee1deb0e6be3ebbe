/*
 * Runs a directory account task for an action. It resolves macros in the action's directory
 * details and turns the task type into a command line for a launcher program beside the running
 * assembly. It then logs and/or runs that command according to the execution mode. HandleADTask
 * drives the flow and calls GetCommandLine, which picks the switches for the task and passes every
 * value through Arg for quoting. An empty command line, from an unmatched task or a failure while
 * building it, skips logging and running, yet the action is still marked Closed and saved.
 */
using System;
using System.Linq;
using System.Text;

namespace MqHRITActionExec
{
    class MqActiveDirectory
    {
        public  bool HandleADTask(MqCenX20.IMqCenApp cenApp, MqCenX20.CMqProject actionsProject, MqAction actTemp, MqDBTools404.CMqDataStore actionsDB, string execMode)
        {
            string commandLine;
            MqCommand mqCommand;
            MqMacroHelper mqMacroHelper;
            MqLogToFile mqLogToFile;

            try
            {
                actTemp.ExecStart = DateTime.Now;
                // the macros of each value are resolved before the value is escaped into the command line
                mqMacroHelper = new MqMacroHelper();
                // Every public string property of the details object is replaced in place with its
                // macro-resolved text, so actTemp itself carries the resolved values from here on;
                // properties of other types are left as they are.
                foreach (System.Reflection.PropertyInfo field in typeof(MqADActionInfo).GetProperties())
                    if (field.PropertyType == typeof(string))
                        field.SetValue(actTemp.ADActionInfo, mqMacroHelper.ResolveMacros((string)field.GetValue(actTemp.ADActionInfo), false, actTemp.ActionID, actionsProject, cenApp));
                commandLine = GetCommandLine(actTemp);
                if (commandLine != "")
                {
                    // Logging happens in both the log-only mode and the combined mode.
                    if (execMode == Constants.EXEC_MODE_LOGGING || execMode == Constants.EXEC_MODE_NORMAL_AND_LOGGING)
                    {
                        mqLogToFile = new MqLogToFile(cenApp);
                        mqLogToFile.LogAction("Running Action " + actTemp.ActionID + " in log mode - Active Directory action would have been run with "+commandLine);
                    }
                    // The command runs in every mode except log-only, so the combined mode both
                    // logs and runs.
                    if (execMode != Constants.EXEC_MODE_LOGGING)
                    {
                        mqCommand = new MqCommand();
                        mqCommand.RunCommand(commandLine);
                    }
                }
                // The action is closed once the steps above finish without an exception, and the
                // method returns whatever Save reports.
                actTemp.ExecStatus = (int)MqAction.Status.Closed;
                actTemp.ExecEnd = DateTime.Now;
                return actTemp.Save(actionsDB);
            }
            catch (Exception ex)
            {
                // Any exception from macro resolution, logging, running or saving ends here with
                // false; ExecStart has already been set on the object but ExecStatus keeps its
                // earlier value.
                MqUtilsNET.MqEventLog.LogError(MqUtilsNET.MqException.Wrap(ex));
                return false;
            }
        }

        /// <summary>
        /// Builds the full command line for the action's task, or returns an empty string when the
        /// task matches no case or building throws.
        /// </summary>
        private string GetCommandLine(MqAction actTemp)
        {
            string activeDirectoryCommandLine = "";
            string launcherPath;
            try
            {
                activeDirectoryCommandLine = "";
                // The launcher path is quoted so that spaces in the install folder survive, and it
                // ends with a space so the first switch follows directly.
                launcherPath = "\"" + System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\DirectoryServicesAdapter.Launcher.exe\" ";

                // Each case names an operation switch, adds only the values that operation uses,
                // each escaped by Arg and wrapped in quotes, and ends with the same three fixed
                // switches; a task value with no case leaves the string empty.
                switch (actTemp.ActionTask)
                {
                    case (int)MqAction.ADTask.NewUser:
                        // The user's password goes through Encrypt before escaping, here and in
                        // the password-change case. For example, domain corp and user name u1
                        // start the arguments as /new /d="corp" /ou="..." /u="u1".
                        activeDirectoryCommandLine = launcherPath + "/new /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /ou=\"" + Arg(actTemp.ADActionInfo.OU) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /up=\"" + Arg(MqCenUtilsNET.MqCenUtils.Encrypt(actTemp.ADActionInfo.Password)) + "\" /fn=\"" + Arg(actTemp.ADActionInfo.FirstName) + "\" /ln=\"" + Arg(actTemp.ADActionInfo.LastName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /hd=\"" + Arg(actTemp.ADActionInfo.HomeDirectory) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.DisableUser:
                        activeDirectoryCommandLine = launcherPath + "/disable /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.DeleteUser:
                        activeDirectoryCommandLine = launcherPath + "/delete /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.EnableUser:
                        activeDirectoryCommandLine = launcherPath + "/enable /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.MoveUserToOU:
                        activeDirectoryCommandLine = launcherPath + "/changeOU /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /ou=\"" + Arg(actTemp.ADActionInfo.OU) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.AddUserToGroup:
                        activeDirectoryCommandLine = launcherPath + "/addGroup /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /grp=\"" + Arg(actTemp.ADActionInfo.GroupName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.RemoveUserFromGroup:
                        activeDirectoryCommandLine = launcherPath + "/remGroup /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /grp=\"" + Arg(actTemp.ADActionInfo.GroupName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.ChangeUserPwd:
                        activeDirectoryCommandLine = launcherPath + "/changePass /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /up=\"" + Arg(MqCenUtilsNET.MqCenUtils.Encrypt(actTemp.ADActionInfo.Password)) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.ResetUserPwd:
                        // Resetting a password sends no new password value, unlike the change
                        // case.
                        activeDirectoryCommandLine = launcherPath + "/resetPass /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;

                    case (int)MqAction.ADTask.SetUserHomeDirectory:
                        activeDirectoryCommandLine = launcherPath + "/sethomedirectory /d=\"" + Arg(actTemp.ADActionInfo.Domain) + "\" /u=\"" + Arg(actTemp.ADActionInfo.UserName) + "\" /a=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserName) + "\" /ap=\"" + Arg(actTemp.ADActionInfo.PrivilegedUserPwd) + "\" /hd=\"" + Arg(actTemp.ADActionInfo.HomeDirectory) + "\" /l=\"eventlog\" /p=\"encrypted\" /s=\"ad\"";
                        break;
                }
                return activeDirectoryCommandLine;
            }
            catch (Exception ex)
            {
                // Returning an empty string makes the caller skip logging and running.
                MqUtilsNET.MqEventLog.LogError(MqUtilsNET.MqException.Wrap(ex));
                return "";
            }
        }

        // escapes a value for use inside a quoted command line argument
        private static string Arg(string value)
        {
            // A null or empty value becomes an empty quoted argument rather than failing.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            // Counts the run of backslashes seen since the last other character, because how they
            // are written depends on what follows them.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // Before a quote the backslashes are doubled and one more escapes the quote
                    // itself, as the usual Windows argument parsing expects; the input x\"y
                    // becomes x\\\"y, three backslashes and then the quote.
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    // Before any other character the backslashes are written unchanged, so c:\dir
                    // keeps its single backslash.
                    sb.Append('\\', backslashes);
                    sb.Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled because the closing quote follows; c:\dir\ becomes
            // c:\dir\\ so that the quote is not escaped.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }
    }
}
