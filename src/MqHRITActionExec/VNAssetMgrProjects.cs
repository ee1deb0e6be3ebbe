namespace MqHRITActionExec
{
    using System;
    using MqCenX20;
    using VNDBUtils;

    public partial class VNAssetMgr
    {
        /// <summary>
        /// Opens the project, which becomes the current one; bNoProject tells that there is no such project.
        /// </summary>
        private CMqProject OpenProject(int iProjectID, IMqCenApp objCenApp, ref bool bNoProject)
        {
            object oProjectID = iProjectID;
            bool bServerFiles = false;
            CMqProject oProject = objCenApp.OpenProject(ref oProjectID, ref bServerFiles);
            bNoProject = (oProject == null);
            return oProject;
        }

        private void CloseProject(int iProjectID, IMqCenApp objCenApp)
        {
            object oProjectID = iProjectID;
            objCenApp.Projects.Remove(ref oProjectID);
        }

        /// <summary>
        /// Copies the fields that the asset type's Visible_Request_Fields names from the asset type to the asset
        /// </summary>
        private bool CopyTo(int iAssetTypeID, int iAssetID, CMqProject oProject)
        {
            string sFields = IfNull(GetValueOfField(oProject, iAssetTypeID, Constants.FLD_ASSETS_VISIBLE_REQ_FLDS));
            string sParams = "";

            foreach (string sField in sFields.Split(new string[] { Constants.MULTI_CHOICE_VAL_DELIM }, StringSplitOptions.RemoveEmptyEntries))
            {
                sParams = sParams + Constants.REC_MGR_FLD_DELIM + sField + Constants.REC_MGR_FLD_VAL_DELIM + VNString.PropStringEncode(IfNull(GetValueOfField(oProject, iAssetTypeID, sField)));
            }

            bool bUrlDecode = true;
            return oProject.Record.Update(ref sParams, ref iAssetID, ref bUrlDecode, false);
        }

        /// <summary>
        /// Completes and closes the request action once all the requested assets have been fulfilled
        /// </summary>
        private void UpdateRequestAction(int iActionID, int iNumFulfilled, int iNumRequested, CMqProject oActions, CMqProject oResources)
        {
            if (iNumFulfilled >= iNumRequested)
            {
                string sParams = Constants.FLD_ACTIONS_REQ_PROGRESS + Constants.REC_MGR_FLD_VAL_DELIM + Constants.ACTION_STATUS_COMPLETED +
                                 Constants.REC_MGR_FLD_DELIM + "nStateID" + Constants.REC_MGR_FLD_VAL_DELIM + Constants.ACTION_STATE_CLOSED;
                bool bUrlDecode = false;
                oActions.Record.Update(ref sParams, ref iActionID, ref bUrlDecode, false);
            }
        }

        private string ResolveMCMacros(string sText, CMqProject oProject, int iRecordID)
        {
            MqMacroHelper objMacroHelper = new MqMacroHelper();
            return objMacroHelper.ResolveMacros(sText, false, iRecordID, oProject, null);
        }
    }
}
