/*
 * Checks asset fulfilment by VNAssetMgr and bulk-asset totals by VNAssetAllocation against a fresh
 * ServerFolder. The constructor seeds request asset 70, which names the fields to copy in
 * Visible_Request_Fields and asks for 2 assets. It also adds two empty assets, 71 and 72, and
 * action 40 of type 8, which points at request 70. The tests call the code under test directly and
 * read the resources and actions stores back with SQL.
 */
using System;
using System.IO;
using Xunit;

namespace MqHRITActionExec.Tests
{
    public class AssetTests : IDisposable
    {
        private readonly ServerFolder server = new ServerFolder();

        public AssetTests()
        {
            server.Exec("resources.db", "INSERT INTO tblDts (nID, tBriefDescription, Comments, Visible_Request_Fields, Number_Requested, nUserID) VALUES" +
                                        " (70, 'ThinkPad; 14 inch', 'Standard=issue', 'tBriefDescription;Comments', 2, 7), (71, NULL, NULL, NULL, NULL, NULL), (72, NULL, NULL, NULL, NULL, NULL)");
            server.Exec("actions.db", "INSERT INTO tblDts (nID, nUsageType, Action_Type, Asset_Request_ID, nStateID) VALUES (40, 1, 8, 70, 'Open')");
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Fulfils request action 40 with the given asset. The tests expect msg to be '' on success
        /// and to hold the refusal text otherwise.
        /// </summary>
        private bool Fulfill(int assetID, ref string msg)
        {
            return new VNAssetMgr().Fulfill(assetID, 40, server.App, ref msg);
        }

        [Fact]
        public void FulfillCopiesTheRequestedDetailsAssignsTheAssetAndCompletesTheRequest()
        {
            // Project 21 is made current first, so the test can check that Fulfill leaves it
            // current.
            server.Open(21);
            string msg = null;

            Assert.True(Fulfill(71, ref msg));
            Assert.Equal("", msg);
            // Only the fields named in Visible_Request_Fields and the user are copied, and values
            // holding ';' and '=' come through whole.
            Assert.Equal("ThinkPad; 14 inch|Standard=issue|7", server.Value("resources.db", "SELECT tBriefDescription || '|' || Comments || '|' || nUserID FROM tblDts WHERE nID=71"));
            // After one of the two assets, the request has no substate yet and stays Open.
            Assert.Equal("|Open", server.Value("actions.db", "SELECT IFNULL(nSubstateID, '') || '|' || nStateID FROM tblDts WHERE nID=40"));
            Assert.Equal(21, server.Server.CurrentProject.ProjectID);

            // The second asset meets Number_Requested 2, so both links appear in tblFulfillment
            // and the request gets substate 7 and state 2.
            Assert.True(Fulfill(72, ref msg));
            Assert.Equal("40:71,40:72", server.Value("actions.db", "SELECT group_concat(nID || ':' || nRelID) FROM tblFulfillment"));
            Assert.Equal("7|2", server.Value("actions.db", "SELECT nSubstateID || '|' || nStateID FROM tblDts WHERE nID=40"));
        }

        [Fact]
        public void FulfillPastTheNumberRequestedIsRefused()
        {
            server.Open(16);
            // Two fulfilment rows already match Number_Requested 2, whatever assets they name.
            server.Exec("actions.db", "INSERT INTO tblFulfillment VALUES (40, 1), (40, 2)");
            string msg = null;

            Assert.False(Fulfill(71, ref msg));
            Assert.Equal("The requested number of assets have already been fulfilled.", msg);
            // A refused fulfilment leaves the asset unassigned.
            Assert.Null(server.Value("resources.db", "SELECT nUserID FROM tblDts WHERE nID=71"));
        }

        [Fact]
        public void AllocatedTotalsComeFromPurchasesAndAllocationsOutOfStorage()
        {
            // Bulk asset 80 has a maximum of 50. Purchases 81 (10 units, 25.5) and 82 (20 units,
            // 40) are linked to it through tblAssetPurch. Assets 83, 84 and 85 are allocations
            // from it with sub-status 1, 2 and 1.
            server.Exec("resources.db", "INSERT INTO tblDts (nID, Maximum_Quantity, Quantity, Line_Item_Total, Related_Bulk_Asset, Asset_Sub_Status) VALUES" +
                                        " (80, 50, NULL, NULL, NULL, NULL), (81, NULL, 10, 25.5, NULL, NULL), (82, NULL, 20, 40, NULL, NULL)," +
                                        " (83, NULL, 3, NULL, 80, 1), (84, NULL, 4, NULL, 80, 2), (85, NULL, 2, NULL, 80, 1);" +
                                        "INSERT INTO tblAssetPurch VALUES (80, 81), (80, 82)");

            Assert.True(new VNAssetAllocation().SetAllocatedTotals(80, server.Open(15)));
            Assert.True(new VNAssetAllocation().SetAllocatedTotals(81, server.Open(15)));

            string totals = "Current_Quantity || '|' || Total_Allocated || '|' || Total_Purchased || '|' || Total_Costs_Over_Time || '|' || Average_Total_Cost_Per_Unit || '|' || Amount_to_Order";
            // Purchased is 10+20=30. Allocated counts sub-status 1 only, 3+2=5, and current is
            // 30-5=25. Costs are 25.5+40=65.50, the average 65.5/30 rounds to 2.18, and the amount
            // to order is 50-25=25.
            Assert.Equal("25|5|30|65.50|2.18|25", server.Value("resources.db", "SELECT " + totals + " FROM tblDts WHERE nID=80"));
            // Asset 81 has no purchases or allocations, so its totals are zero and its average
            // stays empty.
            Assert.Equal("0|0|0|0.00||0", server.Value("resources.db", "SELECT " + totals + " FROM tblDts WHERE nID=81"));
        }

        // the store of the type is a file that holds the asset's purchases and totals but no quantities
        [Theory]
        [InlineData(34)]
        [InlineData(35)]
        [InlineData(32)]
        public void AllocatedTotalsAreNotWrittenWhenAStoreCantBeRead(int storeType)
        {
            server.Exec("resources.db", "INSERT INTO tblDts (nID, Maximum_Quantity, Quantity) VALUES (80, 50, NULL), (81, NULL, 10);" +
                                        "INSERT INTO tblAssetPurch VALUES (80, 81)");
            File.WriteAllText(Path.Combine(server.Location, "other.db"), "");
            server.Exec("other.db", "CREATE TABLE tblAssetPurch (nID INTEGER, nRelID INTEGER); INSERT INTO tblAssetPurch VALUES (80, 81);" +
                                    "CREATE TABLE tblDts (nID INTEGER PRIMARY KEY, Current_Quantity, Total_Allocated, Total_Purchased," +
                                    " Total_Costs_Over_Time, Average_Total_Cost_Per_Unit, Amount_to_Order); INSERT INTO tblDts (nID) VALUES (80)");
            // Points the project 15 store of the given type at other.db and leaves the other
            // stores on resources.db.
            server.Exec("system.db", "UPDATE tblDataStores SET tFile='other.db' WHERE nProjectID=15 AND nType=" + storeType);

            // SetAllocatedTotals reports failure, and neither file gets an Amount_to_Order.
            Assert.False(new VNAssetAllocation().SetAllocatedTotals(80, server.Open(15)));

            Assert.Null(server.Value("resources.db", "SELECT Amount_to_Order FROM tblDts WHERE nID=80"));
            Assert.Null(server.Value("other.db", "SELECT Amount_to_Order FROM tblDts WHERE nID=80"));
        }
    }
}
