/*
 * Appends timestamped messages to a daily log file in an ActionExecLogs folder, placed under the
 * server location or under the running assembly's folder when that location is empty.
 */
using System;

namespace MqHRITActionExec
{
    class MqLogToFile
    {
        string mInstallPath = "";

        public MqLogToFile(MqCenX20.IMqCenApp cenApp)
        {
            mInstallPath = cenApp.ServerLocation;
        }

        public void LogAction(string msg)
        {
            string strLogName, strData, strPath;
            System.IO.StreamReader sr;

            // The file name joins day, month and year with underscores and no zero padding.
            strLogName = System.DateTime.Now.Day + "_" + System.DateTime.Now.Month + "_" + System.DateTime.Now.Year + ".log";
            strData = "";
            strPath = mInstallPath;
            if (strPath == "")
            {
                strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
            strPath = System.IO.Path.Combine(strPath, "ActionExecLogs");
            if (!System.IO.Directory.Exists(strPath))
            {
                System.IO.Directory.CreateDirectory(strPath);
            }
            strPath = System.IO.Path.Combine(strPath, strLogName);
            // Each call reads the whole file and writes it back with the new entry; every entry
            // starts with a line break, so the file begins with an empty line.
            if (System.IO.File.Exists(strPath))
            {
                sr = new System.IO.StreamReader(strPath);
                strData = sr.ReadToEnd();
                sr.Close();
            }
            strData = strData + Environment.NewLine + System.DateTime.Now + "   -   " + msg;
            System.IO.File.WriteAllText(strPath, strData);
        }
    }
}
