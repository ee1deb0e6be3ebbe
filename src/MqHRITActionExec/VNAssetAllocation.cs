/*
 * Recomputes stock figures for a bulk asset and writes them back to the asset's record.
 * SetAllocatedTotals calls GetTotals, which sums quantity and cost over the purchase rows related
 * to the asset, sums quantity over the rows allocated to it and reads its maximum quantity. From
 * these it derives current stock, average unit cost and the amount to order. The query helpers log
 * and rethrow errors, and GetTotals turns any such error into false, in which case nothing is
 * written.
 */
using System;
using System.Text;
using System.Data;

namespace MqHRITActionExec
{
    public class VNAssetAllocation : IVNAssetAllocation
    {
        public bool SetAllocatedTotals(int lngAssetID, MqCenX20.CMqProject objAssetProject)
        {
            int lngCurrentStock = 0;
            int lngTotalAllocated = 0;
            int lngTotalPurchased = 0;
            string strCostTotal = "";
            string strAvgUnitCost = "";
            int lngAmountToOrder = 0;
            bool blnRetVal = false;
            string strRecordInfo;
            int lngRecordID;
            bool blnUrlDecode;

            try
            {
                // An asset ID of zero or less returns false without querying.
                if (lngAssetID > 0)
                {
                    if (GetTotals(ref lngCurrentStock, ref lngTotalAllocated, ref lngTotalPurchased,
                        ref strCostTotal, ref strAvgUnitCost, ref lngAmountToOrder, lngAssetID, objAssetProject))
                    {
                        // One update string carries all six fields. With 10 purchased at a total
                        // cost of 250, 4 allocated and a maximum of 8, it holds
                        // Current_Quantity=6, Total_Costs_Over_Time=250.00,
                        // Average_Total_Cost_Per_Unit=25.00 and Amount_to_Order=2.
                        strRecordInfo = "Current_Quantity=" + lngCurrentStock +
                            ";Total_Allocated=" + lngTotalAllocated +
                            ";Total_Purchased=" + lngTotalPurchased +
                            ";Total_Costs_Over_Time=" + strCostTotal +
                            ";Average_Total_Cost_Per_Unit=" + strAvgUnitCost +
                            ";Amount_to_Order=" + lngAmountToOrder;

                        lngRecordID = lngAssetID;
                        blnUrlDecode = false;
                        // The method returns the result of this record update.
                        blnRetVal = objAssetProject.Record.Update(ref strRecordInfo, ref lngRecordID, ref blnUrlDecode, false);
                    }

                    
                }
                return blnRetVal;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
                return false;
            }
        }

        private bool GetTotals(ref int lngCurrentStock, ref int lngTotalAllocated, ref int lngTotalPurchased, ref string strCostTotal, ref string strAvgUnitCost,
            ref int lngAmountToOrder, int lngAssetID, MqCenX20.CMqProject objAssetProject)
        {
            double dblCostTotal = 0;
            int lngMaxQty = 0;

            try
            {
                // Outputs are reset first, so a failure partway leaves zeros and empty strings
                // rather than earlier values.
                lngTotalPurchased = 0;
                lngCurrentStock = 0;
                lngTotalAllocated = 0;
                strCostTotal = "";
                strAvgUnitCost = "";
                lngAmountToOrder = 0;

                // get values we need
                lngTotalPurchased = GetTotalPurchased(ref dblCostTotal, lngAssetID, objAssetProject); // only looks at active psmt
                lngTotalAllocated = GetTotalAllocated(lngAssetID, objAssetProject); // only looks at active dts
                if (!GetValuesFromAsset(ref lngMaxQty, lngAssetID, objAssetProject)) // Max Qty
                    return false;

                // calc some values
                if (lngTotalPurchased > 0)
                {
                    // The average is set only when something was purchased, which avoids dividing
                    // by zero; otherwise it stays empty.
                    strAvgUnitCost = IfNullC(dblCostTotal / lngTotalPurchased);
                }
                // Costs are formatted with two decimals and the current culture's group separator,
                // so 1234.5 becomes 1,234.50 under a culture that groups with commas.
                strCostTotal = IfNullC(dblCostTotal);
                // Current stock is negative when more is allocated than purchased, and that raises
                // the amount to order above the maximum.
                lngCurrentStock = lngTotalPurchased - lngTotalAllocated;
                lngAmountToOrder = lngMaxQty - lngCurrentStock;
                // When stock exceeds the maximum, the amount to order is clamped to zero; a
                // maximum of 8 and a stock of 11 give 0 rather than -3.
                if (lngAmountToOrder < 0)
                {
                    lngAmountToOrder = 0;
                }
               
                return true;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Looks up the related purchase IDs, then sums Quantity and Line_Item_Total over the
        /// matching rows from the record data store; the total cost comes back through
        /// dblCostTotal.
        /// </summary>
        private int GetTotalPurchased(ref double dblCostTotal, int lngAssetID, MqCenX20.CMqProject objAssetProject)
        {
            ADODB.Recordset rst;
            string strSQL;
            string strRelID;
            MqDBTools404.cenDSConnectionReturnEnum retConn;

            try
            {
                int lngTotalPurchased = 0;
                dblCostTotal = 0;
                
                strRelID = GetRelPurchases(lngAssetID, objAssetProject);
                // With no related purchases, no query runs and both totals stay zero.
                if (strRelID != "")
                {
                    strSQL = "SELECT [Quantity], [Line_Item_Total] FROM [tblDts] WHERE [nID] IN (" + strRelID + ")";
                    retConn = MqDBTools404.cenDSConnectionReturnEnum.c_dsConn_Connected;
                    rst = new ADODB.Recordset();
                    rst.Open(strSQL, MqCenUtilsNET.MqCenUtils.GetDataStore(objAssetProject.GetAllDataStores(), MqDBTools404.cenDataStoreType.c_dstMqRecord).GetConnection(ref retConn),
                        ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.CommandTypeEnum.adCmdText);

                    while (!rst.EOF)
                    {
                        lngTotalPurchased = lngTotalPurchased + MqCenUtilsNET.MqCenUtils.IfNullL(rst.Fields["Quantity"]);
                        // A null or unconvertible cost counts as zero through IfNullDbl.
                        dblCostTotal = dblCostTotal + IfNullDbl(rst.Fields["Line_Item_Total"].Value);
                        rst.MoveNext();
                    }
                    rst.Close();
                }
                return lngTotalPurchased;
            }
            catch (Exception ex)
            {
                throw MqUtilsNET.MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Sums Quantity over the rows linked to the asset through Related_Bulk_Asset whose
        /// sub-status is not the storage value, using the activity data store. A non-empty
        /// strAdditionalWhere is added as an extra AND clause.
        /// </summary>
        private int GetTotalAllocated(int lngAssetID, MqCenX20.CMqProject objAssetProject, string strAdditionalWhere = "")
        {
            ADODB.Recordset rst;
            string strSQL;
            MqDBTools404.cenDSConnectionReturnEnum retConn;


            try
            {
                int lngTotalAllocated = 0;

                strSQL = "SELECT [Quantity] FROM [tblDts] WHERE ([Related_Bulk_Asset]=" + lngAssetID + " AND [Asset_Sub_Status]<>" + Constants.RES_ASSIGNMENT_STATUS_STORAGE + ")";
                if (strAdditionalWhere != "")
                    strSQL = strSQL + " AND (" + strAdditionalWhere + ")";

                retConn = MqDBTools404.cenDSConnectionReturnEnum.c_dsConn_Connected;
                rst = new ADODB.Recordset();
                rst.Open(strSQL, MqCenUtilsNET.MqCenUtils.GetDataStore(objAssetProject.GetAllDataStores(), MqDBTools404.cenDataStoreType.c_dstMqActivity).GetConnection(ref retConn),
                    ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.CommandTypeEnum.adCmdText);

                while (!rst.EOF)
                {
                    lngTotalAllocated = lngTotalAllocated + MqCenUtilsNET.MqCenUtils.IfNullL(rst.Fields["Quantity"]);
                    rst.MoveNext();
                }
                rst.Close();
                return lngTotalAllocated;
            }
            catch (Exception ex)
            {
                throw MqUtilsNET.MqEventLog.LogError(ex);
            }
        }

        /// <summary>
        /// Returns all nRelID values stored for the asset, joined with commas, for use in an IN
        /// list; an asset with none yields an empty string.
        /// </summary>
        private string GetRelPurchases(int lngAssetID, MqCenX20.CMqProject objAssetProject)
        {
            string strSQL;
            MqDBTools404.cenDSConnectionReturnEnum retConn;

            try
            {
                string str = "";

                strSQL = "SELECT [nRelID] FROM [tblAssetPurch] WHERE [nID]=" + lngAssetID;
                retConn = MqDBTools404.cenDSConnectionReturnEnum.c_dsConn_Connected;
                object val = null;

                ADODB.Recordset rst = MqCenUtilsNET.MqCenUtils.GetDataStore(objAssetProject.GetAllDataStores(),
                    MqDBTools404.cenDataStoreType.c_dstMqActivity).GetConnection(ref retConn).Execute(strSQL, out val, -1);

                if (!rst.EOF)
                {
                    // get returns a comma-delimited string
                    str = rst.GetString(ADODB.StringFormatEnum.adClipString, -1, "", ",", "");
                }
                rst.Close();

                // must remove trailing commas else we get a SQL error
                str = str.TrimEnd(",".ToCharArray());

                // For related IDs 12 and 15, GetString gives 12,15 with a trailing comma, and the
                // trim leaves 12,15.
                return str;

            }
            catch (Exception ex)
            {
                throw MqUtilsNET.MqEventLog.LogError(ex);
            }
        }
        /// <summary>
        /// Formats a value as text with two decimals; null, DBNull or a formatting error gives
        /// 0.00.
        /// </summary>
        private string IfNullC(object varField)
        {
            // just added converting to a currency value because it is for calculated column
            try
            {
                if (varField == null)
                {
                    return "0.00";
                }
                else if (varField == System.DBNull.Value)
                {
                    return "0.00";
                }
                return string.Format("{0:N2}", varField);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
                return "0.00";
            }
        }

        /// <summary>
        /// Converts a field value to double, giving 0 for null, DBNull or a value Convert cannot
        /// handle, so such rows add nothing to the cost.
        /// </summary>
        private double IfNullDbl(object varField)
        {
            try
            {
                if (varField == null)
                {
                    return 0;
                }
                else if (varField == System.DBNull.Value)
                {
                    return 0;
                }
                return System.Convert.ToDouble(varField);
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Reads Maximum_Quantity from the asset record by field name; an exception returns false,
        /// which makes GetTotals fail and stops the update.
        /// </summary>
        private bool GetValuesFromAsset(ref int lngMaxQty, int lngAssetID, MqCenX20.CMqProject objAssetProj)
        {
            MqCenInt.IMqERecordsMgr objAssetRecMgr;

            try
            {
                objAssetRecMgr = (MqCenInt.IMqERecordsMgr)objAssetProj.Record;
                lngMaxQty = MqCenUtilsNET.MqCenUtils.IfNullL(objAssetRecMgr.GetValueOfField(lngAssetID, "Maximum_Quantity"));

                return true;
            }
            catch (Exception ex)
            {
                MqUtilsNET.MqEventLog.LogError(ex);
                return false;
            }
        }

           
    }
}
