/*
 * Fulfills asset requests and builds delimited field strings for request action records. Fulfill
 * compares the fulfillment records already stored for a request action with the number requested
 * in the resource catalog. If more are needed, it copies the requested details onto the asset, may
 * assign the asset to an owner and records the fulfillment. It then closes the catalog projects it
 * opened and reopens the project that was current on entry. The two GetMapped methods each read
 * one row by nID and append encoded field/value pairs for the actions catalog. Most methods catch
 * every exception, log it and return false, 0 or an empty string in its place.
 */
namespace MqHRITActionExec
{
    using System;
    using System.Linq;
    using MqCenX20;
    using MqDBTools404;
    using MqCenInt;
    using VNDBUtils;
    using MqCensusWeb65;
    using MqUtilsNET;
    using MqCenUtilsNET;
    using System.Data;

    public partial class VNAssetMgr : IVNAssetMgr
    {
        /// <summary>
        /// Returns true once CopyTo succeeds, unless Assign then returns false; sMsg is cleared
        /// first and explains why no copy was made. If an exception is thrown, it is logged, its
        /// message goes to sMsg and false is returned, and the closing and reopening steps at the
        /// end do not run on that path.
        /// </summary>
        public bool Fulfill(int iAssetID, int iRequestActionID, IMqCenApp objCenApp, ref string sMsg)
        {
            try
            {
                sMsg = "";
                bool bRetVal = false;
                bool bNoResourceCatalog = false;
                bool bNoActionsCatalog = false;
                bool bServerFiles = false;
                // Read before any catalog is opened, so that the same project can be passed back
                // to objCenApp.OpenProject at the end.
                dynamic oCurrentProjectID = objCenApp.CurrentProject.ProjectID;

                CMqProject proResourceCatalog = OpenProject(Constants.RESOURCE_PROJECT_ID, objCenApp, ref bNoResourceCatalog);
                CMqProject proActions = OpenProject(Constants.ACTIONS_PROJECT_ID, objCenApp, ref bNoActionsCatalog);
                // The record data store of the actions project, used to count and insert rows in
                // the fulfillment table.
                VNDataStore vnDSActionsDat = new VNDataStore(MqCenUtils.GetDataStore(proActions.GetAllDataStores(), cenDataStoreType.cenDataStoreRecord));

                // The request action's asset-request field holds a record ID in the resource
                // catalog, and the next lines use it as that record ID.
                int iAssetTypeFromRequest = MqCenUtils.IfNullL(GetValueOfField(proActions, iRequestActionID, Constants.FLD_ACTIONS_ASSET_REQUEST_ID));
                int iNumberRequested = MqCenUtils.IfNullL(GetValueOfField(proResourceCatalog, iAssetTypeFromRequest, Constants.FLD_ASSETS_NUM_REQUESTED));
                // Counts every fulfillment row for this action; the helper also returns 0 when its
                // query fails.
                int iNumFulfilled = GetNumFulfilled(iRequestActionID, vnDSActionsDat);                                

                // Example: 3 requested and 2 already fulfilled goes ahead; 3 and 3 stops with the
                // message below. With nothing requested (0), the request always counts as already
                // fulfilled.
                if (iNumFulfilled < iNumberRequested)
                {
                    if (CopyTo(iAssetTypeFromRequest, iAssetID, proResourceCatalog))
                    {
                        // The owner comes from the resource catalog record, not from the asset; an
                        // owner above zero is treated as an employee ID for the assignment.
                        int iOwner = MqCenUtils.IfNullL(GetValueOfField(proResourceCatalog, iAssetTypeFromRequest, Constants.FLD_OWNER));
                        bRetVal = true;

                        if (iOwner > 0)
                        {
                            CMqAsset objAsset = new CMqAsset();
                            objAsset.Initialize(objCenApp);
                            // Replaces the true set above with the result of the assignment, but
                            // the fulfillment record below is still added even when Assign fails.
                            bRetVal = objAsset.Assign(iAssetID, Constants.ASSIGN_TYPE_EMPLOYEE, iOwner, 0);
                        }

                        // Add a record in fulfillment catalog and mark the action complete if all requests have been fulfilled...

                        if(iRequestActionID > 0)
                        {
                            // Returns false when this asset/action pair is already recorded, so
                            // adding the same asset twice does not raise the count.
                            if(AddFulfillmentRec(iRequestActionID, iAssetID, vnDSActionsDat))
                            {
                                // Passes the count including this fulfillment. Example: 2 existing
                                // rows plus this one gives 3, compared against the number
                                // requested.
                                UpdateRequestAction(iRequestActionID, iNumFulfilled + 1, iNumberRequested, proActions, proResourceCatalog);
                            }
                        }
                    }
                    else
                    {
                        sMsg = "Unable to copy the requested asset details to the asset.";
                    }
                }
                else
                {
                    sMsg = "The requested number of assets have already been fulfilled.";
                }

                // Close the projects that were opened...

                if (!bNoResourceCatalog)
                {
                    // A catalog is closed only when OpenProject left its flag false.
                    CloseProject(Constants.RESOURCE_PROJECT_ID, objCenApp);
                }

                if (!bNoActionsCatalog)
                {
                    CloseProject(Constants.ACTIONS_PROJECT_ID, objCenApp);
                }

                bServerFiles = false;
                // bServerFiles is reset before being passed by reference to reopen the project
                // saved at the start.
                objCenApp.OpenProject(ref oCurrentProjectID, ref bServerFiles);

                return bRetVal;
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                sMsg = err.Message;
                return false;
            }
        }        
  
        /// <summary>
        /// Get the mapped string of the fields for the request action catalog based off the asset type
        /// </summary>
        /// <param name="iAssetType">asset type in the resource catalog for the asset being added to an employee</param>
        /// <param name="vnDSAssetsDat">hook into the resource catalog</param>
        private string GetMappedAssetTypeRequestActionVals(int iAssetType, VNDataStore vnDSAssetsDat, VNDataStore vnDSUsers, int iRequestedForID, CMqProject oProject, assetRequestType iRequestType, int iRequestedAsset)
        {
            try
            {
                // Reads, in one query, the owner, the approvers for three levels, the no-approval
                // groups, the priority, the name, the approval and allocation settings and the
                // minimum approvers of resource catalog row iAssetType.
                string sData = "SELECT [" + Constants.FLD_ASSETS_REQ_ACT_OWNER + "], [" + 
                                                  Constants.FLD_ASSETS_REQ_ACT_LVL_1_APPR + "], [" +
                                                  Constants.FLD_ASSETS_REQ_ACT_LVL_2_APPR + "], [" +
                                                  Constants.FLD_ASSETS_REQ_ACT_LVL_3_APPR + "], [" +
                                                  Constants.FLD_ASSETS_NO_APPR_GRPS_LVL_1 + "], [" +
                                                  Constants.FLD_ASSETS_NO_APPR_GRPS_LVL_2 + "], [" +
                                                  Constants.FLD_ASSETS_NO_APPR_GRPS_LVL_3 + "], [" +
                                                  Constants.FLD_ASSETS_REQ_PRIORITY + "], [" +
                                                  Constants.FLD_ASSETS_NAME + "], [" +
                                                  Constants.FLD_ASSETS_APPROVAL_NEEDED_FOR + "], [" +
                                                  Constants.FLD_ASSETS_ALLOCATION_RULE + "], [" +
                                                  Constants.FLD_ASSETS_MIN_APPROVERS_REQ +
                                                  "] FROM [tblDts] WHERE [nID]=" + iAssetType;

                // Each pair is appended as REC_MGR_FLD_DELIM, field name, REC_MGR_FLD_VAL_DELIM
                // and encoded value, so a non-empty result begins with the field delimiter; an
                // empty result means no row was found or an error occurred.
                string sParams = "";
                // bAppr records whether any approval level was included; the first level that is
                // included sets iApprovalLvl.
                int iApprovalLvl = Constants.ACTION_STATUS_AWAITING_LVL_1;
                bool bAppr = false;

                DataSet oRS = vnDSAssetsDat.ExecuteQuery(sData);

                using (DataTable tbl = oRS.Tables[0])
                {
                    if (tbl.Rows.Count > 0)
                    {
                        DataRow row = tbl.Rows[0];

                        if (!IsNullValue(row[Constants.FLD_ASSETS_REQ_ACT_OWNER]))
                        {
                            sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_REQ_OWNER + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(row[Constants.FLD_ASSETS_REQ_ACT_OWNER].ToString());
                        }

                        // A level's approvers are added only when the requested-for employee is
                        // not in that level's no-approval groups. Example: level 1 is skipped
                        // through group membership and level 2 is included, giving AWAITING_LVL_2;
                        // an included level 3 is still written but does not change the status.
                        if (!IsNullValue(row[Constants.FLD_ASSETS_REQ_ACT_LVL_1_APPR]))
                        {
                            string sDefined = IfNull(row[Constants.FLD_ASSETS_NO_APPR_GRPS_LVL_1]);

                            if (!ApprovalNotRequired(iRequestedForID, sDefined, vnDSUsers))
                            {
                                // The approver text is passed through ResolveMCMacros with the
                                // project and the requested asset before it is encoded.
                                sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_REQ_LVL_1_APPR + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(ResolveMCMacros(row[Constants.FLD_ASSETS_REQ_ACT_LVL_1_APPR].ToString(), oProject, iRequestedAsset));

                                if (!bAppr)
                                {
                                    iApprovalLvl = Constants.ACTION_STATUS_AWAITING_LVL_1;
                                    bAppr = true;
                                }
                            }
                        }

                        if (!IsNullValue(row[Constants.FLD_ASSETS_REQ_ACT_LVL_2_APPR]))
                        {
                            string sDefined = IfNull(row[Constants.FLD_ASSETS_NO_APPR_GRPS_LVL_2]);

                            if (!ApprovalNotRequired(iRequestedForID, sDefined, vnDSUsers))
                            {
                                sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_REQ_LVL_2_APPR + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(ResolveMCMacros(row[Constants.FLD_ASSETS_REQ_ACT_LVL_2_APPR].ToString(), oProject, iRequestedAsset));
                                if (!bAppr)
                                {
                                    iApprovalLvl = Constants.ACTION_STATUS_AWAITING_LVL_2;
                                    bAppr = true;
                                }
                            }
                        }

                        if (!IsNullValue(row[Constants.FLD_ASSETS_REQ_ACT_LVL_3_APPR]))
                        {
                            string sDefined = IfNull(row[Constants.FLD_ASSETS_NO_APPR_GRPS_LVL_3]);

                            if (!ApprovalNotRequired(iRequestedForID, sDefined, vnDSUsers))
                            {
                                sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_REQ_LVL_3_APPR + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(ResolveMCMacros(row[Constants.FLD_ASSETS_REQ_ACT_LVL_3_APPR].ToString(), oProject, iRequestedAsset));
                                if (!bAppr)
                                {
                                    iApprovalLvl = Constants.ACTION_STATUS_AWAITING_LVL_3;
                                    bAppr = true;
                                }
                            }
                        }

                        if (!IsNullValue(row[Constants.FLD_ASSETS_REQ_PRIORITY]))
                        {
                            sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_REQ_PRIORITY + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(row[Constants.FLD_ASSETS_REQ_PRIORITY].ToString());
                        }

                        if (!IsNullValue(row[Constants.FLD_ASSETS_NAME]))
                        {
                            // The action name is the catalog name with a fixed "Request New Asset:
                            // " prefix.
                            sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_NAME + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode("Request New Asset: " + row[Constants.FLD_ASSETS_NAME]);
                        }

                        // No level qualified, so the request goes straight to awaiting
                        // fulfillment.
                        if (!bAppr)
                        {
                            iApprovalLvl = Constants.ACTION_STATUS_AWAITING_FULFILLMENT;
                        }

                        int iProgressStatus = 0;

                        // Both settings must be present. int.Parse throws on a non-numeric value,
                        // and the outer catch then discards the whole string and returns "".
                        if (!IsNullValue(row[Constants.FLD_ASSETS_APPROVAL_NEEDED_FOR]) && !IsNullValue(row[Constants.FLD_ASSETS_ALLOCATION_RULE]))
                        {
                                iProgressStatus = GetRequestActionStatus(iRequestType, int.Parse(row[Constants.FLD_ASSETS_APPROVAL_NEEDED_FOR].ToString()), int.Parse(row[Constants.FLD_ASSETS_ALLOCATION_RULE].ToString()), iApprovalLvl, bAppr);
                        }

                        // A result of 0, from an unmatched allocation rule or a helper error,
                        // falls back to the approval status chosen above.
                        if (iProgressStatus <= 0)
                        {
                            iProgressStatus = iApprovalLvl;
                        }
                                   
                        if (!IsNullValue(row[Constants.FLD_ASSETS_MIN_APPROVERS_REQ]))
                        {
                            sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_MIN_VOTERS + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(row[Constants.FLD_ASSETS_MIN_APPROVERS_REQ].ToString());
                        }

                        // The progress field is appended whenever a row was found, even if no
                        // other field was.
                        sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_REQ_PROGRESS + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(iProgressStatus.ToString());
                    }                    
                }

                return sParams;
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                return "";
            }
        }

        /// <summary>
        /// Uses the approval status only when approvers exist and the approval-needed setting
        /// covers this request type; otherwise the allocation rule picks the status. Example: a
        /// role request whose setting is APPROVAL_NEEDED_FOR_REQS falls through to the allocation
        /// rule. A rule outside the three cases leaves 0, and the caller then uses its default.
        /// </summary>
        private int GetRequestActionStatus(assetRequestType iRequestType, int iApprovalNeeded, int iAllocationRule, int iDefaultApprovalStatus, bool bHasApprovers)
        {
            try
            {
                int iStatus = 0;

                if (bHasApprovers)
                {
                    if (iRequestType == assetRequestType.role)
                    {
                        if (iApprovalNeeded == Constants.APPROVAL_NEEDED_FOR_ROLES || iApprovalNeeded == Constants.APPROVAL_NEEDED_FOR_ROLES_AND_REQS)
                            iStatus = iDefaultApprovalStatus;
                    }
                    else if (iRequestType == assetRequestType.request)
                    {
                        if (iApprovalNeeded == Constants.APPROVAL_NEEDED_FOR_REQS || iApprovalNeeded == Constants.APPROVAL_NEEDED_FOR_ROLES_AND_REQS)
                            iStatus = iDefaultApprovalStatus;
                    }
                }

                if (iStatus == 0)
                {
                    // It doesn't need approval or no approval groups are defined...check the allocation rule

                    switch (iAllocationRule)
                    {
                        case Constants.ALLOCATION_RULE_FROM_STORAGE:
                            // Request storage item...
                            iStatus = Constants.ACTION_STATUS_AWAITING_STORAGE_RETRIEVAL;
                            break;
                        case Constants.ALLOCATION_RULE_CREATE_NEW:
                            // Request asset creation...
                            iStatus = Constants.ACTION_STATUS_AWAITING_ASSET_CREATION;
                            break;
                        case Constants.ALLOCATION_RULE_MANUAL:
                            //Just fulfill it...
                            iStatus = Constants.ACTION_STATUS_AWAITING_FULFILLMENT;
                            break;
                    }
                }

                return iStatus;
            }
            catch (Exception err)
            {
                MqUtilsNET.MqEventLog.LogError(err);
                return 0;
            }
        }

        /// <summary>
        /// Get the mapped string of the fields for the request action catalog given the asset being assigned
        /// </summary>
        /// <param name="iAssetID">asset ID in the asset catalog for the asset being added to an employee</param>
        /// <param name="vnDSAssetsDat">hook into the resource catalog</param>
        private string GetMappedAssetRequestActionVals(int iAssetID, VNDataStore vnDSAssetsDat, ref int iRequestedFor)
        {
            // Reads the submitter and owner of asset iAssetID. iRequestedFor is reset to 0 only
            // after the query runs, so a query that throws leaves the caller's value unchanged.
            try
            {
                string sData = "SELECT [" + Constants.FLD_SUBMITTER + "], [" +
                                            Constants.FLD_OWNER +
                                            "] FROM [tblDts] WHERE [nID]=" + iAssetID;

                string sParams = "";

                DataSet oRS = vnDSAssetsDat.ExecuteQuery(sData);
                iRequestedFor = 0;

                using (DataTable tbl = oRS.Tables[0])
                {
                    if (tbl.Rows.Count > 0)
                    {
                        DataRow row = tbl.Rows[0];

                        if (!IsNullValue(row[Constants.FLD_SUBMITTER]))
                        {
                            sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_SUBMITTER + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(row[Constants.FLD_SUBMITTER].ToString());
                        }

                        if (!IsNullValue(row[Constants.FLD_OWNER]))
                        {
                            iRequestedFor = MqCenUtils.IfNullL(row[Constants.FLD_OWNER]);
                            // The same owner ID is written under two action fields, the requested
                            // owner and the employee ID, and is also returned through
                            // iRequestedFor.
                            sParams = sParams + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_REQUESTED_OWNER + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(iRequestedFor.ToString()) + Constants.REC_MGR_FLD_DELIM + Constants.FLD_ACTIONS_EMPLOYEE_ID + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(iRequestedFor.ToString());
                        }
                    }
                }

                return sParams;
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                return "";
            }

        }

        /// <summary>
        /// Adds a record in the fulfillment catalog for the specified asset and action
        /// </summary>
        private bool AddFulfillmentRec(int iActionID, int iAssetID, VNDataStore vnDSActionsDat)
        {
            try
            {
                // Looks for an existing row for this exact action/asset pair before inserting, so
                // each pair is stored at most once.
                string sData = "SELECT * FROM [" + Constants.TBL_FULFILLMENT + "] WHERE [" + Constants.FLD_FULFILLMENT_ACTION_ID + "]=" + iActionID
                                                + " AND [" + Constants.FLD_FULFILLMENT_ASSET_ID + "]=" + iAssetID;
                DataSet oRS = vnDSActionsDat.ExecuteQuery(sData);

                using (DataTable tbl = oRS.Tables[0])
                {
                    if (tbl.Rows.Count == 0)
                    {
                        // Add a record...
                        sData = "INSERT INTO [" + Constants.TBL_FULFILLMENT + "] ([" + Constants.FLD_FULFILLMENT_ACTION_ID + "], [" + Constants.FLD_FULFILLMENT_ASSET_ID + "]) " +
                                    "VALUES (" + iActionID + "," + iAssetID + ")";
                        // The insert is issued through ExecuteQuery; its returned DataSet is not
                        // used.
                        vnDSActionsDat.ExecuteQuery(sData);
                    }
                    else
                    {
                        // the asset already fulfils this request
                        return false;
                    }
                }

                // True only after an insert; a duplicate or an exception returns false, and
                // Fulfill then skips updating the request action.
                return true;
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                return false;
            }
        }

        /// <summary>
        /// Get the number of fulfillment records of a request action...
        /// </summary>
        private int GetNumFulfilled(int iActionID, VNDataStore vnDSActionsDat)
        {
            try
            {
                // Every fulfillment row for the action is counted, whatever asset it names.
                string sData = "SELECT * FROM [" + Constants.TBL_FULFILLMENT + "] WHERE [" + Constants.FLD_FULFILLMENT_ACTION_ID + "]=" + iActionID;
                DataSet oRS = vnDSActionsDat.ExecuteQuery(sData);

                using (DataTable tbl = oRS.Tables[0])
                {
                    return tbl.Rows.Count;
                }
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                return 0;
            }

        }

        /// <summary>
        /// True for a null reference or DBNull; an empty string or zero counts as a value.
        /// </summary>
        private static bool IsNullValue(object rowVal)
        {
            try
            {
                bool isNull = false;

                if (rowVal == null)
                {
                    isNull = true;
                }
                else if (rowVal is DBNull)
                {
                    isNull = true;
                }

                return isNull;
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                return false;
            }
        }

        /// <summary>
        /// Reads a field through the project's record manager; when the lookup throws, an empty
        /// string is returned instead of a field value.
        /// </summary>
        private dynamic GetValueOfField(CMqProject objProject, int iRecID, string sFieldName)
        {
            try
            {
                IMqERecordsMgr objRecord;
                objRecord = (IMqERecordsMgr)objProject.Record;
                return objRecord.GetValueOfField(iRecID, sFieldName);
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                return "";
            }
        }

        /// <summary>
        /// True only when the employee ID is above zero, the group list is not empty and one of its
        /// semicolon-separated names exactly matches an entry returned by GetGroups. Example:
        /// "Managers;IT" checks "Managers", then "IT", and stops at the first match.
        /// </summary>
        private bool ApprovalNotRequired(int iEmployeeID, string sGroups, VNDataStore dsUsers)
        {
            try
            {
                bool bNoApproval = false;

                // First check if the employee belongs a group that has been defined

                if (iEmployeeID > 0 && sGroups != "")
                {
                    IMqGroupMgr objGroupMgr = new CMqGroupMgr();
                    objGroupMgr.Initialize(dsUsers.MQDataStore);

                    // If GetGroups does not return an object array, the cast throws and the catch
                    // returns false, so approval stays required.
                    object[] aMemberOf = (object[])objGroupMgr.GetGroups(false, iEmployeeID);
                    string[] aDefined = sGroups.Split(';');

                    foreach (string sGroup in aDefined)
                    {
                        // Contains on an object array compares with Equals, so a group name
                        // matches only a string entry with the same case and spelling.
                        if (aMemberOf.Contains(sGroup))
                        {
                            bNoApproval = true;
                            break;
                        }
                    }
                }

                return bNoApproval;
            }
            catch (Exception err)
            {
                MqUtilsNET.MqEventLog.LogError(err);
                return false;
            }
        }

        /// <summary>
        /// Gives an empty string for null or DBNull and the value's ToString otherwise; the helpers
        /// above use it to read optional columns safely.
        /// </summary>
        public static string IfNull(object rowVal)
        {
            string sVal = string.Empty;

            try
            {
                if(!IsNullValue(rowVal))
                {
                    sVal = rowVal.ToString();
                }

                return sVal;
            }
            catch (Exception err)
            {
                MqUtilsNET.MqEventLog.LogError(err);
                return sVal;
            }
        }

        /// <summary>
        /// Returns the lowest ID of an asset whose sub-status is storage, whose Level_2 equals the
        /// base type and whose tShowInSummary is '-1'; returns 0 when none exists or the query
        /// fails.
        /// </summary>
        private int GetAssetFromStorage(int iBaseAssetType, VNDataStore dsAssetsDat)
        {
            try
            {
                int iAssetID = 0;

                // ORDER BY the ID column ascending makes the first row the lowest ID, which is the
                // only row read.
                string sData = "SELECT [" + Constants.FLD_ID + "] FROM [tblDts] WHERE [Asset_Sub_Status]=" + Constants.RES_ASSIGNMENT_STATUS_STORAGE + " AND [Level_2]=" + iBaseAssetType
                                + " AND [tShowInSummary]='-1' ORDER BY [" + Constants.FLD_ID + "]";

                DataSet oRS = dsAssetsDat.ExecuteQuery(sData);

                using (DataTable tbl = oRS.Tables[0])
                {
                    if (tbl.Rows.Count > 0)
                    {
                        DataRow row = tbl.Rows[0];

                        if (!IsNullValue(row[Constants.FLD_ID]))
                        {
                            iAssetID = int.Parse(row[Constants.FLD_ID].ToString());
                        }
                    }
                }

                return iAssetID;
            }
            catch (Exception err)
            {
                // Handle the exception
                MqUtilsNET.MqEventLog.LogError(err);
                return 0;
            }
        }
    }
}
