/*
 * Declares the contracts for running actions against a project through an application object,
 * setting an asset's allocated totals from a project and fulfilling an asset request action, plus
 * enums of action event kinds and request kinds.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Timers;

using MqCensusWeb65;
using MqCenX20;

namespace MqHRITActionExec
{
    [GuidAttribute("9DF6E05B-91D8-4e6d-9ADA-BB45A9EA243B")]
    public interface IMqHRITActionExec
    {
        void PerformActions(CMqProject project, IMqCenApp cenApp);
    }

    [GuidAttribute("60871559-9BB4-43a7-91C7-A8D54C9686FA")]
    public interface IVNAssetAllocation
    {
        bool SetAllocatedTotals(int lngAssetID, CMqProject objAssetProject);
    }

    [GuidAttribute("FFC0802A-8E54-4b41-837A-E4C405304E5D")]
    public interface IVNAssetMgr
    {
        /// <summary>
        /// The result comes back as a bool, and the implementation can hand a message back through
        /// sMsg.
        /// </summary>
        bool Fulfill(int iAssetID, int iRequestActionID, IMqCenApp objCenApp,
                     ref System.String sMsg);
    }

    [GuidAttribute("D285DFA5-B83E-4b4e-A496-2043A2B2DA02")]
    public enum actionEventType
    {
        /// <summary>
        /// Neither enum has a zero member, so an unset value of 0 matches no name.
        /// </summary>
        provisioning = 1,
        deprovisioning = 2,
        hiringApproval = 3,
        request = 4,
        repair = 5
    }

    [GuidAttribute("09CDEF05-9BE6-4fc0-AC4F-71925E43F20B")]
    public enum assetRequestType
    {
        request = 1,
        role = 2
    }
}
