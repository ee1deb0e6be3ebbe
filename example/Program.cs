// The host's part: opens a server folder with the app stand-in, calls the plug-in's entry point that the job names
// and prints what came back.
using System;
using MqCenUtilsNET;
using MqCenX20;
using MqDBTools404;
using MqHRITActionExec;

class Program
{
    /// <summary>
    /// Boxes the ID because the app's OpenProject takes it by reference as an object; the second
    /// argument is always passed as false.
    /// </summary>
    static CMqProject OpenProject(CMqCenApp cenApp, int projectID)
    {
        object id = projectID;
        bool serverFiles = false;
        return cenApp.OpenProject(ref id, ref serverFiles);
    }

    static int Main(string[] args)
    {
        // Every job needs the folder, a job name and at least one number, so fewer than three
        // arguments stops here with exit code 2.
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: <server folder> perform <projectID> | queue <employeeID> <eventType> | trigger <assetID> <eventType>"
                                    + " | fulfill <assetID> <requestActionID> | totals <projectID> <assetID>");
            return 2;
        }
        CMqCenApp server = new CMqCenApp(args[0]);
        // the plug-in takes the app as the host's COM interface
        IMqCenApp cenApp = (IMqCenApp)(object)server;
        // A value that is not a number throws FormatException here instead of printing the usage
        // text.
        int first = int.Parse(args[2]);
        // A missing fourth argument becomes 0, so "perform 5" runs with first=5 and second=0;
        // queue, trigger, fulfill and totals would also take 0 as their second value.
        int second = args.Length > 3 ? int.Parse(args[3]) : 0;
        // Both stores come from the fixed actions project and are read for every job, though only
        // queue and trigger pass them on.
        CMqProject actions = OpenProject(server, Constants.ACTIONS_PROJECT_ID);
        CMqDataStore actionsDat = MqCenUtils.GetDataStore(actions.GetAllDataStores(), cenDataStoreType.cenDataStoreRecord);
        CMqDataStore resourcesDat = MqCenUtils.GetDataStore(actions.GetAllDataStores(), (cenDataStoreType)2048);
        switch (args[1])
        {
            case "perform":
                new MqHRITActionExec.MqHRITActionExec().PerformActions(OpenProject(server, first), cenApp);
                Console.WriteLine("performed the actions of project " + first);
                break;
            case "queue":
                // second is cast to actionEventType with no range check, so any integer reaches
                // the plug-in.
                new MqHRITActionExec.MqHRITActionExec().AddActionsToBeExecuted(resourcesDat, actionsDat, first, (actionEventType)second, cenApp);
                Console.WriteLine("queued the actions of employee " + first + " for event " + (actionEventType)second);
                break;
            case "trigger":
                Console.WriteLine("triggered: " + new VNActionMgr().TriggerExecuteByAsset(resourcesDat, actionsDat, first, (actionEventType)second, cenApp));
                break;
            case "fulfill":
                string msg = "";
                bool fulfilled = new VNAssetMgr().Fulfill(first, second, cenApp, ref msg);
                // msg starts empty and is printed in brackets only when Fulfill has set it.
                Console.WriteLine("fulfilled: " + fulfilled + (msg == "" ? "" : " (" + msg + ")"));
                break;
            case "totals":
                // totals reads the project first and the asset second, so SetAllocatedTotals gets
                // the asset ID and the opened project.
                Console.WriteLine("totals set: " + new VNAssetAllocation().SetAllocatedTotals(second, OpenProject(server, first)));
                break;
            default:
                Console.Error.WriteLine("unknown job " + args[1]);
                return 2;
        }
        // 0 comes back only after a known job ran without throwing; both argument errors return 2.
        return 0;
    }
}
