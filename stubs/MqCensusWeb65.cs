// Stand-in for MqCensusWeb65's asset object: assigning an asset sets its owner (nUserID) in the resource store.
using System;
using ADODB;
using MqCenUtilsNET;
using MqCenX20;
using MqDBTools404;

namespace MqCensusWeb65
{
    public class CMqAsset : _CMqAsset
    {
        private _IMqCenApp _cenApp;

        public bool Initialize(_IMqCenApp objCenApp)
        {
            _cenApp = objCenApp;
            return true;
        }

        // the preparation of a new asset is the host's and not part of this stand-in
        public int Prepare(int lngBaseAssetType, int lngAssetIDToUse, int lngEventualAssignType = 0)
        {
            throw new NotSupportedException();
        }

        public bool Assign(int lngAssetID, int lngAssignType, int lngAssignToID, int lngFromRoleID = 0)
        {
            object recordsAffected;
            cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
            CMqDataStore resources = MqCenUtils.GetDataStore(_cenApp.DataStores, (cenDataStoreType)2048);
            resources.GetConnection(ref reqType).Execute("UPDATE [tblDts] SET [nUserID]=" + lngAssignToID + " WHERE [nID]=" + lngAssetID, out recordsAffected, 1);
            return Convert.ToInt32(recordsAffected) > 0;
        }
    }
}
