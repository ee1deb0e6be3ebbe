// Stand-in for MqWebAdapter, the web adapter to the help-desk and change-management server: it opens the named
// project of the server folder that the environment variable MQ_WEB_ADAPTER_SERVER points at and hands on to that
// project's records manager. Sign-in is not rebuilt: the user and password are not checked.
using System;
using MqCenX20;

namespace MqWebAdapter
{
    public interface IMqRecordsMgr
    {
        int Add(string values, string project, string user, string password);

        string GetInfo(int id, string fields, string project, string user, string password);
    }

    public class MqRecordsMgr : IMqRecordsMgr
    {
        private static CMqRecordsMgr OpenProject(string project)
        {
            CMqCenApp server = new CMqCenApp(Environment.GetEnvironmentVariable("MQ_WEB_ADAPTER_SERVER"));
            object name = project;
            bool serverFiles = false;
            return server.OpenProject(ref name, ref serverFiles).Record;
        }

        public int Add(string values, string project, string user, string password)
        {
            bool urlDecode = false;
            return OpenProject(project).Add(ref values, ref urlDecode);
        }

        public string GetInfo(int id, string fields, string project, string user, string password)
        {
            return OpenProject(project).GetInfo(ref id, ref fields);
        }
    }
}
