/*
 * Declares the imported COM interface of an asset object, which takes an application object,
 * prepares an asset of a base type and assigns an asset.
 */
using System;
using System.Runtime.InteropServices;

using ADODB;

using MqCenX20;
using MqUtilsNET;

namespace MqCensusWeb65
{
    [ComImport]
    [Guid("1754713C-829E-414D-9E99-2F8A816C59AD")]
    public interface _CMqAsset
    {

        [DispId(1610809344)]
        bool Initialize(_IMqCenApp objCenApp);

        /// <summary>
        /// C# callers may omit lngAssetIDToUse and lngEventualAssignType, and both then go out as
        /// 0.
        /// </summary>
        [DispId(1610809347)]
        int Prepare(int lngBaseAssetType, [Optional] int lngAssetIDToUse,
                    int lngEventualAssignType = 0);

        [DispId(1610809348)]
        bool Assign(int lngAssetID, int lngAssignType, int lngAssignToID, int lngFromRoleID = 0);

    } // _CMqAsset
}
