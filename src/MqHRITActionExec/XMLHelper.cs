/*
 * Turns an XML string holding a saved ADO recordset into an open Recordset by writing the text to
 * an in-memory stream, rewinding it and opening the recordset from it; the stream is closed either
 * way, and failures are logged and rethrown wrapped.
 */
using System;
using ADODB;

namespace MqHRITActionExec
{
    public class MqXMLHelper
    {
        public ADODB.Recordset XMLStringToRecordset(string XMLRecordset)
        {
            try
            {
                ADODB.Stream s = new ADODB.Stream();
                ADODB.Recordset r = new ADODB.Recordset();

                s.Open(Type.Missing, ConnectModeEnum.adModeUnknown, StreamOpenOptionsEnum.adOpenStreamUnspecified, null, null);
                s.WriteText(XMLRecordset, StreamWriteEnum.adWriteChar);
                // Rewinding is needed because writing leaves the position at the end of the
                // stream.
                s.Position = 0;
                try
                {
                    r.Open(s, Type.Missing, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, 0);
                }
                finally
                {
                    s.Close();
                }
                return r;
            }
            catch (Exception ex)
            {
                throw MqUtilsNET.MqEventLog.LogError(MqUtilsNET.MqException.Wrap(ex));
            }
        }
    }
}
