/*
 * Checks actions that make help-desk or change tickets through the web adapter, plus manual and
 * approval actions. The tests run PerformActions several times and watch each run row and record
 * between runs. Ticket actions are read through Exec, which joins the status, ticket id, ticket
 * state and owner. The other tests read the action record itself.
 */
using System;
using Xunit;

namespace MqHRITActionExec.Tests
{
    public class TicketActionTests : IDisposable
    {
        private readonly ServerFolder server = new ServerFolder();

        public void Dispose()
        {
            server.Dispose();
        }

        private string Exec(int actionID)
        {
            // IFNULL turns a missing state or owner into an empty part, so a fresh ticket reads as
            // '2|1||'.
            return server.Value("actions.db", "SELECT nStatus || '|' || nTicketID || '|' || IFNULL(tTicketState, '') || '|' || IFNULL(tTicketOwner, '') FROM tblActionExec WHERE nActionID=" + actionID);
        }

        [Theory]
        [InlineData(3, "helpdesk.db")]
        [InlineData(1, "change.db")]
        public void TicketActionRunsUntilItsTicketIsClosed(int type, string ticketStore)
        {
            // Ticket_Default_Values holds field=value pairs split by ';', and its Summary macro
            // resolves to 'Action 1' in the new ticket.
            server.AddAction(1, type, ", Ticket_Default_Values", ", 'tBriefDescription=Laptop for <MqField:Summary>;nStateID=Open'");

            server.Perform();
            Assert.Equal("2|1||", Exec(1));
            Assert.Equal("Laptop for Action 1|Open", server.Value(ticketStore, "SELECT tBriefDescription || '|' || nStateID FROM tblDts WHERE nID=1"));

            // The owner assigned here shows in the run row after the next run, while the status
            // stays 2.
            server.Exec(ticketStore, "UPDATE tblDts SET nUserID=12 WHERE nID=1");
            server.Perform();
            Assert.Equal("2|1|Open|12", Exec(1));

            // Closing the ticket ends the run at status 3 and records the Closed state.
            server.Exec(ticketStore, "UPDATE tblDts SET nStateID='Closed' WHERE nID=1");
            server.Perform();
            Assert.Equal("3|1|Closed|12", Exec(1));
        }

        [Theory]
        [InlineData(3, 410)]
        [InlineData(1, 411)]
        public void InMode3AnActionWhoseTicketCantBeMadeStaysPending(int type, int projectSetting)
        {
            // The project setting is renamed to a name that has no project, so no ticket can be
            // made in mode 3. The action is logged but stays at 1.
            server.Exec("system.db", "INSERT INTO tblSettings VALUES (432, '3'); UPDATE tblSettings SET tValue='Retired' WHERE nID=" + projectSetting);
            server.AddAction(1, type, ", Ticket_Default_Values", ", 'nStateID=Open'");

            server.Perform();

            Assert.Contains("Running Action 1 in log mode", server.ActionLog());
            Assert.Equal("1", server.Status(1));
        }

        [Fact]
        public void NoTicketIsMadeWithoutTheUserSetting()
        {
            // Without setting 413, a warning goes to the error stream and no ticket is made.
            server.Exec("system.db", "DELETE FROM tblSettings WHERE nID=413");
            server.AddAction(1, 3, ", Ticket_Default_Values", ", 'nStateID=Open'");

            string log = ServerFolder.Log(server.Perform);

            Assert.Contains("Warning: Unable to create the HelpDesk ticket", log);
            Assert.Null(server.Value("helpdesk.db", "SELECT nID FROM tblDts"));
            Assert.Equal("1", server.Status(1));
        }

        [Fact]
        public void ManualActionWaitsUntilItsRecordIsClosed()
        {
            server.AddAction(1, 4, ", Comments", ", 'Set up the desk of <MqField:Summary>'");

            server.Perform();
            // The manual action gets substate 5 and Action_Started 1. Its Comments, with the macro
            // resolved, go to mDescription, and Summary goes to tBriefDescription.
            Assert.Equal("5|1|Set up the desk of Action 1|Action 1", server.Value("actions.db", "SELECT nSubstateID || '|' || Action_Started || '|' || mDescription || '|' || tBriefDescription FROM tblDts WHERE nID=1"));
            Assert.Equal("2", server.Status(1));

            // Another run without closing the record leaves the status at 2.
            server.Perform();
            Assert.Equal("2", server.Status(1));

            server.Exec("actions.db", "UPDATE tblDts SET nStateID='Closed' WHERE nID=1");
            server.Perform();
            Assert.Equal("3", server.Status(1));
        }

        [Fact]
        public void ApprovalActionGetsItsVotersAndEndsWhenItsRecordIsClosed()
        {
            server.AddAction(1, 6, ", Voters_ID1, Voters_ID2", ", 'Managers;<MqField:Summary>', 'HR & IT'");

            server.Perform();
            // The macro in Voters_ID1 resolves, the '&' in Voters_ID2 stays as it is, and the
            // unset Voters_ID3 stays empty; the substate becomes 14.
            Assert.Equal("14|1|Managers;Action 1|HR & IT|", server.Value("actions.db", "SELECT nSubstateID || '|' || Action_Started || '|' || Voters_ID1 || '|' || Voters_ID2 || '|' || IFNULL(Voters_ID3, '') FROM tblDts WHERE nID=1"));
            Assert.Equal("2", server.Status(1));

            server.Exec("actions.db", "UPDATE tblDts SET nStateID='Closed' WHERE nID=1");
            server.Perform();
            Assert.Equal("3", server.Status(1));
        }
    }
}
