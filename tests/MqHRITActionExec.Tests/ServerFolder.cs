/*
 * Builds a throwaway server folder for one test and gives tests SQL access to its files and
 * handles to the server. The constructor writes the projects, data stores, settings, user and
 * directory rows into system.db, then opens the app. The other data files are reached by name
 * through Exec and Value. Perform runs the action executor on project 16, and Status, ActionLog
 * and Log read back what it did. Dispose removes the whole folder.
 */
using System;
using System.IO;
using ADODB;
using MqCenX20;
using MqDBTools404;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MqHRITActionExec.Tests
{
    // A server folder as the host has it: the app (system.db), the resource project 15, the actions project 16,
    // and the help-desk (20) and change-management (21) projects that the web adapter serves from the same folder.
    public class ServerFolder : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps the folders of different tests apart.
        /// </summary>
        public readonly string Location = Path.Combine(Path.GetTempPath(), "mqhrit-" + Guid.NewGuid().ToString("N"));
        public readonly CMqCenApp Server;
        public readonly IMqCenApp App;

        public ServerFolder()
        {
            Directory.CreateDirectory(Location);
            // The web adapter reads the server folder from this variable. The variable is
            // process-wide, and the assembly turns off parallel test runs.
            Environment.SetEnvironmentVariable("MQ_WEB_ADAPTER_SERVER", Location);
            // Settings 410 and 411 hold the names of the help-desk and change projects, and 412
            // holds this folder. Settings 413 and 414 hold a user and a password. The ticket tests
            // change or delete some of these settings.
            Exec("system.db", "INSERT INTO tblProjects VALUES (15, 'Resources'), (16, 'Actions'), (20, 'HelpDesk'), (21, 'Change');" +
                 "INSERT INTO tblDataStores VALUES (0, 33, 'system.db'), (0, 2048, 'resources.db'), (15, 32, 'resources.db'), (15, 34, 'resources.db')," +
                 " (15, 35, 'resources.db'), (16, 32, 'actions.db'), (20, 32, 'helpdesk.db'), (21, 32, 'change.db');" +
                 "INSERT INTO tblSettings VALUES (410, 'HelpDesk'), (411, 'Change'), (412, '" + Location + "'), (413, 'svc'), (414, 'pw');" +
                 "INSERT INTO tblUser (nID, tName, Employment_Status) VALUES (7, 'Ann Lee', 1);" +
                 "INSERT INTO tblLDAP VALUES (1, 'corp.example.com', 'admin', 'secret');");
            Server = new CMqCenApp(Location);
            // The cast goes through object so that it compiles between unrelated types. It
            // succeeds only if the app object implements IMqCenApp.
            App = (IMqCenApp)(object)Server;
        }

        public void Exec(string file, string sql)
        {
            Query(file, sql);
        }

        public string Value(string file, string sql)
        {
            Recordset rs = Query(file, sql);
            // Gives the first column of the first row as a string, or null when there is no row or
            // that value is NULL.
            return rs.EOF || rs.Fields[0].Value is DBNull ? null : Convert.ToString(rs.Fields[0].Value);
        }

        private Recordset Query(string file, string sql)
        {
            object affected;
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            // Each call opens a new data store on the named file in Location.
            return new CMqDataStore(Path.Combine(Location, file)).GetConnection(ref reqType).Execute(sql, out affected, 1);
        }

        // an action of employee 7 with a pending run
        public void AddAction(int id, int type, string columns = "", string values = "", int eventType = 1)
        {
            // The columns and values are appended as they are, so each must start with ', '.
            // Summary is set to 'Action <id>', which the macro tests resolve, and the run row
            // takes the action's id with status 1.
            Exec("actions.db", "INSERT INTO tblDts (nID, nUsageType, Employee_ID, Summary, Action_Type, Event_Type" + columns + ") VALUES (" +
                 id + ", 1, 7, 'Action " + id + "', " + type + ", " + eventType + values + ");" +
                 "INSERT INTO tblActionExec (nID, nActionID, nStatus) VALUES (" + id + ", " + id + ", 1)");
        }

        public string Status(int actionID)
        {
            // Null when the action has no run row.
            return Value("actions.db", "SELECT nStatus FROM tblActionExec WHERE nActionID=" + actionID);
        }

        public CMqProject Open(int projectID)
        {
            // The id is boxed into an object because OpenProject takes it by ref.
            object id = projectID;
            bool serverFiles = false;
            return Server.OpenProject(ref id, ref serverFiles);
        }

        public void Perform()
        {
            new MqHRITActionExec().PerformActions(Open(16), App);
        }

        // what the event log got while the action ran
        public static string Log(Action action)
        {
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so an action that throws still puts the original error
                // stream back.
                Console.SetError(error);
            }
            return log.ToString();
        }

        public string ActionLog()
        {
            // The file under ActionExecLogs is named by today's day, month and year, joined by '_'
            // without leading zeros. A missing file reads as empty.
            string file = Path.Combine(Location, "ActionExecLogs", DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public void Dispose()
        {
            // Deletes the folder and everything the tests wrote into it.
            Directory.Delete(Location, true);
        }
    }
}
