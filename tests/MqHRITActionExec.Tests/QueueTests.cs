/*
 * Checks how actions get queued into tblActionExec. Some tests call AddActionsToBeExecuted and
 * TriggerExecuteByAsset directly; others go through PerformActions, when an employee's job ends or
 * their last hiring approval closes. Actions are seeded without a run row, so any row in
 * tblActionExec comes from the code under test. Queued and ResourceStatus sum up the runs and the
 * resource statuses as sorted 'id:status' lists for exact comparison.
 */
using System;
using MqCenUtilsNET;
using MqDBTools404;
using Xunit;

namespace MqHRITActionExec.Tests
{
    public class QueueTests : IDisposable
    {
        private readonly ServerFolder server = new ServerFolder();

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Picks a data store of project 16 by type. From the rows ServerFolder writes, 2048 is
        /// resources.db and 32 is actions.db.
        /// </summary>
        private CMqDataStore Store(int type)
        {
            return MqCenUtils.GetDataStore(server.Open(16).GetAllDataStores(), (cenDataStoreType)type);
        }

        /// <summary>
        /// Adds an action of type 2 with the command 'true' for the given employee, event type and
        /// related resource, with no run row yet.
        /// </summary>
        private void AddQueuedAction(int id, int employeeID, int eventType, int resourceID = 0)
        {
            server.Exec("actions.db", "INSERT INTO tblDts (nID, nUsageType, Employee_ID, Action_Type, Event_Type, Related_Resource, Command) VALUES (" +
                                      id + ", 1, " + employeeID + ", 2, " + eventType + ", " + resourceID + ", 'true')");
        }

        private string Queued()
        {
            // The inner ORDER BY sorts runs by action, so the joined string compares exactly, for
            // example '1:1,2:1'.
            return server.Value("actions.db", "SELECT group_concat(nActionID || ':' || nStatus) FROM (SELECT nActionID, nStatus FROM tblActionExec ORDER BY nActionID)");
        }

        private string ResourceStatus()
        {
            return server.Value("resources.db", "SELECT group_concat(nID || ':' || Status) FROM (SELECT nID, Status FROM tblDts ORDER BY nID)");
        }

        [Fact]
        public void EmployeeEventQueuesEachOfItsActionsOnce()
        {
            AddQueuedAction(1, 7, 1);
            AddQueuedAction(2, 7, 1);
            AddQueuedAction(3, 7, 2);
            AddQueuedAction(4, 8, 1);
            MqHRITActionExec exec = new MqHRITActionExec();

            // Only the actions of employee 7 with event type 1 should be queued, and the second
            // identical call must add no duplicates.
            exec.AddActionsToBeExecuted(Store(2048), Store(32), 7, actionEventType.provisioning, server.App);
            exec.AddActionsToBeExecuted(Store(2048), Store(32), 7, actionEventType.provisioning, server.App);

            Assert.Equal("1:1,2:1", Queued());
        }

        [Fact]
        public void ResourceDeprovisioningQueuesItsActionsOrEndsAtOnce()
        {
            // Both resources belong to employee 7 with status 4; only resource 50 has an action of
            // event type 2 tied to it.
            server.Exec("resources.db", "INSERT INTO tblDts (nID, nUserID, Status) VALUES (50, 7, 4), (51, 7, 4)");
            AddQueuedAction(1, 7, 2, 50);
            AddQueuedAction(2, 7, 1, 51);
            VNActionMgr mgr = new VNActionMgr();

            // Resource 50 queues action 1 and moves to status 9. Resource 51 has no matching
            // action, so nothing is queued and it moves straight to status 5.
            Assert.True(mgr.TriggerExecuteByAsset(Store(2048), Store(32), 50, actionEventType.deprovisioning, server.App));
            Assert.True(mgr.TriggerExecuteByAsset(Store(2048), Store(32), 51, actionEventType.deprovisioning, server.App));

            Assert.Equal("1:1", Queued());
            Assert.Equal("50:9,51:5", ResourceStatus());
        }

        [Theory]
        [InlineData("0", "tblUser_Employment")]
        [InlineData("1", "tblUser")]
        public void EmployeeWhoseLastJobEndedIsTerminatedWithTheirDeprovisioningActions(string jobSetting, string jobTable)
        {
            // Setting 319 picks the table that holds the job end: with '0' the end is set on the
            // tblUser_Employment row, and with '1' on tblUser.
            server.Exec("system.db", "INSERT INTO tblSettings VALUES (319, '" + jobSetting + "');" +
                                     "INSERT INTO tblUser_Employment (nID, Employment_Status, Job_Position) VALUES (9, 1, 110);" +
                                     "INSERT INTO tblUser (nID, Employment_Status, Job_Position) VALUES (9, 1, 110);" +
                                     "UPDATE " + jobTable + " SET End_Date='2026-01-01', End_Time='09:00:00' WHERE nID=9");
            server.Exec("resources.db", "INSERT INTO tblDts (nID, nUserID, Role_ID, Status) VALUES (53, 9, 110, 4), (54, 9, 110, 4)");
            // Actions 22 and 23 have event type 2, and 22 is tied to resource 53. Action 24 has
            // event type 1 and must stay unqueued.
            AddQueuedAction(22, 9, 2, 53);
            AddQueuedAction(23, 9, 2);
            AddQueuedAction(24, 9, 1);

            // The assertions are checked after two runs, by which time the queued actions must
            // have reached status 3.
            server.Perform();
            server.Perform();

            // The employee gets status 3 in the chosen job table and in tblUser.
            Assert.Equal("3", server.Value("system.db", "SELECT Employment_Status FROM " + jobTable + " WHERE nID=9"));
            Assert.Equal("3", server.Value("system.db", "SELECT Employment_Status FROM tblUser WHERE nID=9"));
            Assert.Equal("22:3,23:3", Queued());
            // Resource 53 has its action and goes to 9; resource 54 has none and keeps status 4.
            Assert.Equal("53:9,54:4", ResourceStatus());
        }

        [Fact]
        public void EmployeeWithAnotherJobKeepsItAndLosesOnlyTheEndedJobsResources()
        {
            // Employee 8 holds two job rows: the first has the values 100, 200 and 300 and an end
            // set, and the second has 101, 200 and 301 and no end.
            server.Exec("system.db", "INSERT INTO tblUser (nID, Employment_Status) VALUES (8, 1);" +
                                     "INSERT INTO tblUser_Employment VALUES (8, 1, 100, 200, 300, 400, '2026-01-01', '09:00:00'), (8, 1, 101, 200, 301, 401, NULL, NULL)");
            // By role, resource 50 is on 100 with action 20, 51 on the kept job's 101, 52 on the
            // ended job's 300 with no action, and 53 on 200, which both jobs share.
            server.Exec("resources.db", "INSERT INTO tblDts (nID, nUserID, Role_ID, Status) VALUES (50, 8, 100, 4), (51, 8, 101, 4), (52, 8, 300, 4), (53, 8, 200, 4)");
            AddQueuedAction(20, 8, 2, 50);
            AddQueuedAction(21, 8, 2);

            server.Perform();

            Assert.Equal("1", server.Value("system.db", "SELECT Employment_Status FROM tblUser WHERE nID=8"));
            // Only the ended job row turns to 3; the employee stays at 1.
            Assert.Equal("3,1", server.Value("system.db", "SELECT group_concat(Employment_Status) FROM tblUser_Employment WHERE nID=8"));
            Assert.Equal("20:3", Queued());
            // Only resources of the ended job change: 50 goes through its action to 9 and 52 goes
            // straight to 5. The shared 53 and the kept job's 51 stay at 4.
            Assert.Equal("50:9,51:4,52:5,53:4", ResourceStatus());
        }

        [Fact]
        public void ClosingTheLastHiringApprovalQueuesProvisioningAndActivatesTheEmployee()
        {
            // Employee 7 starts at status 2. Actions 1 and 2 are approvals of event type 3, and
            // action 3 has event type 1 and no run row.
            server.Exec("system.db", "UPDATE tblUser SET Employment_Status=2 WHERE nID=7");
            server.AddAction(1, 6, "", "", 3);
            server.AddAction(2, 6, "", "", 3);
            AddQueuedAction(3, 7, 1);
            server.Perform();

            server.Exec("actions.db", "UPDATE tblDts SET nStateID='Closed' WHERE nID=1");
            server.Perform();
            // With one approval still open, action 3 is not queued and the employee keeps status
            // 2.
            Assert.Equal("1:3,2:2", Queued());
            Assert.Equal("2", server.Value("system.db", "SELECT Employment_Status FROM tblUser WHERE nID=7"));

            server.Exec("actions.db", "UPDATE tblDts SET nStateID='Closed' WHERE nID=2");
            server.Perform();
            // Closing the last approval queues action 3 and sets the employee to 1.
            Assert.Equal("1:3,2:3,3:1", Queued());
            Assert.Equal("1", server.Value("system.db", "SELECT Employment_Status FROM tblUser WHERE nID=7"));
        }
    }
}
