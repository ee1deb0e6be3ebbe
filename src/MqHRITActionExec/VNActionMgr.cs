/*
 * Gives COM callers a single entry point that queues the actions for an asset event. It always
 * passes 0 as the resource status.
 */
using System;
using System.Runtime.InteropServices;

using ADODB;
using Scripting;

using MqCenUtilsNET;
using MqCenInt;
using MqCenX20;
using MqDBTools404;
using MqSQL10;
using MqUtilsNET;

namespace MqHRITActionExec
{
    [ComVisible(true)]
    public class VNActionMgr
    {
        [ComVisible(true)]
        public bool TriggerExecuteByAsset(CMqDataStore dsAssetsDat, CMqDataStore dsActionsDat, int iAssetID, actionEventType iEventType, IMqCenApp oCenApp)
        {
            try
            {
                MqEventLog.LogInformation("TriggerExecuteByAsset " + iAssetID + " " + iEventType);
                MqHRITActionExec actionExec = new MqHRITActionExec();
                // AddActionsToBeExecutedByResource logs and swallows its own errors, so true here
                // only means that no exception reached this method.
                actionExec.AddActionsToBeExecutedByResource(dsAssetsDat, dsActionsDat, iAssetID, 0, iEventType, oCenApp);
                return true;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
                return false;
            }
        }
    }
}
