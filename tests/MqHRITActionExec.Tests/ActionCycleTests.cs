/*
 * Drives the action executor over a fresh ServerFolder in each test and checks what one or more
 * PerformActions runs leave behind: the status in tblActionExec, rows in tblMailQueue, files a
 * command made, the day's action log and warnings on the error stream. Each test seeds actions of
 * employee 7 through ServerFolder.AddAction, which also gives each action a pending run with
 * status 1. It then calls Perform and reads the results back with SQL. xUnit makes a new instance
 * for each test, so every test gets its own folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace MqHRITActionExec.Tests
{
    public class ActionCycleTests : IDisposable
    {
        private readonly ServerFolder server = new ServerFolder();

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Adds an email action of type 5. AddAction sets Summary to 'Action &lt;id&gt;', so the
        /// subject should resolve to 'Welcome Action &lt;id&gt;'. The recipient is spliced into the
        /// SQL as is, so it must hold no single quote.
        /// </summary>
        private void AddEmail(int id, string to)
        {
            server.AddAction(id, 5, ", Email_To, Email_From, Email_Subject, Email_Body",
                             ", '" + to + "', 'hr@example.com', 'Welcome <MqField:Summary>', 'Hello'");
        }

        [Fact]
        public void EmailActionIsFinishedWithItsMacrosResolvedInTheMailQueue()
        {
            // The recipient macro resolves too, so the mail for action 1 should go to 'Action 1'
            // at the example domain.
            AddEmail(1, "<MqField:Summary>@example.com");

            server.Perform();

            Assert.Equal("3", server.Status(1));
            // The run row must get both a start time and an end time, not only a status.
            Assert.NotNull(server.Value("actions.db", "SELECT dStart FROM tblActionExec WHERE nActionID=1 AND dEnd IS NOT NULL"));
            Assert.Equal("Action 1@example.com|Welcome Action 1|Hello", server.Value("actions.db", "SELECT tRecipients || '|' || tSubject || '|' || mBodyText FROM tblMailQueue"));
            // No setting 432 is written here, and the test expects nothing in the day's action
            // log.
            Assert.Equal("", server.ActionLog());
        }

        [Fact]
        public void EmailWithoutRecipientStaysPendingWithAWarning()
        {
            // An empty recipient should keep the run at status 1 and queue no mail.
            AddEmail(1, "");

            // The warning goes to the error stream, which Log captures while Perform runs.
            string log = ServerFolder.Log(server.Perform);

            Assert.Equal("1", server.Status(1));
            Assert.Contains("Warning: There must be both a recipient and a sender", log);
            Assert.Null(server.Value("actions.db", "SELECT nID FROM tblMailQueue"));
        }

        [Fact]
        public void CommandActionRunsItsCommand()
        {
            // Action 1 makes a file. Action 2 prints 100000 lines before it makes its file, so it
            // checks that a command with much output still reaches its end. Action 3 names a
            // program that does not exist.
            string made = Path.Combine(server.Location, "made-by-action");
            string madeAfterOutput = Path.Combine(server.Location, "made-after-output");
            server.AddAction(1, 2, ", Command", ", 'touch " + made + "'");
            server.AddAction(2, 2, ", Command", ", 'sh -c \"seq 1 100000; touch " + madeAfterOutput + "\"'");
            server.AddAction(3, 2, ", Command", ", '" + Path.Combine(server.Location, "no-such-program") + " --now'");

            server.Perform();

            // The files may appear after Perform returns, so the test polls up to 50 times at 100
            // ms each, about 5 seconds, for both of them.
            for (int i = 0; i < 50 && !(File.Exists(made) && File.Exists(madeAfterOutput)); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(made));
            Assert.True(File.Exists(madeAfterOutput));
            Assert.Equal("3", server.Status(1));
            // A command that cannot start leaves its run at status 1.
            Assert.Equal("1", server.Status(3));
        }

        [Fact]
        public void ActiveDirectoryActionsLogTheLauncherCommandLineInLogMode()
        {
            // With setting 432 at '2', the launcher command lines should be written to the action
            // log.
            server.Exec("system.db", "INSERT INTO tblSettings VALUES (432, '2')");
            // Action_Task 6 should give /addGroup and 5 should give /changeOU. LDAP_Domain 1 picks
            // the tblLDAP row whose domain and sign-in columns fill /d, /a and /ap.
            server.AddAction(1, 7, ", Action_Task, LDAP_Domain, AD_User_Name, AD_Group", ", 6, 1, 'alee', 'Staff'");
            server.AddAction(2, 7, ", Action_Task, LDAP_Domain, AD_User_Name, AD_OU", ", 5, 1, 'alee', 'OU=Sales'");
            // Action 3 takes its user name from a Comments value that holds a quote and an extra
            // /grp switch. The last Contains expects that quote escaped with a backslash, so the
            // extra switch stays inside the /u value.
            server.AddAction(3, 7, ", Action_Task, LDAP_Domain, AD_User_Name, AD_Group, Comments", ", 6, 1, '<MqField:Comments>', 'Staff', 'a\" /grp=\"Admins'");

            server.Perform();

            string log = server.ActionLog();
            Assert.Contains("DirectoryServicesAdapter.Launcher.exe\" /addGroup /d=\"corp.example.com\" /u=\"alee\" /grp=\"Staff\" /a=\"admin\" /ap=\"secret\"", log);
            Assert.Contains("/changeOU /d=\"corp.example.com\" /u=\"alee\" /ou=\"OU=Sales\" /a=\"admin\"", log);
            Assert.Contains("/addGroup /d=\"corp.example.com\" /u=\"a\\\" /grp=\\\"Admins\" /grp=\"Staff\"", log);
            Assert.Equal("3", server.Status(1));
            Assert.Equal("3", server.Status(2));
        }

        [Theory]
        [InlineData("2", false)]
        [InlineData("3", true)]
        public void ExecModeLogsEachActionAndRunsItOnlyInMode3(string mode, bool runs)
        {
            // Mode '2' only logs, while mode '3' logs and also queues the mail; in both modes the
            // run reaches status 3.
            server.Exec("system.db", "INSERT INTO tblSettings VALUES (432, '" + mode + "')");
            AddEmail(1, "ann@example.com");

            server.Perform();

            Assert.Contains("Running Action 1 in log mode - Email would have been sent to ann@example.com", server.ActionLog());
            Assert.Equal(runs, server.Value("actions.db", "SELECT nID FROM tblMailQueue") != null);
            Assert.Equal("3", server.Status(1));
        }

        [Fact]
        public void ActionWaitsForItsPreviousActionAndItsEarliestStartDate()
        {
            // Action 1 is a manual action. Action 2 waits on it through Previous_Action, and
            // action 3 gets an earliest start date one day ahead.
            server.AddAction(1, 4);
            AddEmail(2, "ann@example.com");
            server.Exec("actions.db", "UPDATE tblDts SET Previous_Action=1 WHERE nID=2");
            AddEmail(3, "ann@example.com");
            server.Exec("actions.db", "UPDATE tblDts SET Earliest_Start_Date='" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") + "' WHERE nID=3");

            server.Perform();
            Assert.Equal("2", server.Status(1));
            Assert.Equal("1", server.Status(2));
            Assert.Equal("1", server.Status(3));

            // Closing the record of action 1 lets the next run finish it and, in that same run,
            // action 2; action 3 still waits for its date.
            server.Exec("actions.db", "UPDATE tblDts SET nStateID='Closed' WHERE nID=1");
            server.Perform();
            Assert.Equal("3", server.Status(1));
            Assert.Equal("3", server.Status(2));
            Assert.Equal("1", server.Status(3));
        }

        [Fact]
        public void FieldMacroTransformationsChangeTheResolvedValueOfTheirField()
        {
            // Type 1 rows replace a regex match with mTextToReplace, and type 2 rows replace the
            // literal mTransformation text with it. Summary 'Action 1' loses its trailing digit
            // and its space becomes '.', giving 'Action.'. The first word of Comments becomes 'x'.
            server.Exec("actions.db", "INSERT INTO tblFieldMacroTransf (tFieldType, mTextToReplace, mTransformation, nTranfType) VALUES" +
                                      " ('Summary', '.', ' ', 2), ('Summary', '', '[0-9]+$', 1), ('Comments', 'x', 'Ann', 2)");
            server.AddAction(1, 5, ", Comments, Email_To, Email_From, Email_Subject, Email_Body",
                             ", 'Ann Lee', '<MqField:Summary>example.com', 'hr@example.com', '<MqField:Comments>', ''");

            server.Perform();

            Assert.Equal("Action.example.com|x Lee", server.Value("actions.db", "SELECT tRecipients || '|' || tSubject FROM tblMailQueue"));
        }
    }
}
