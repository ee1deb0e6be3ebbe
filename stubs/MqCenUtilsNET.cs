// Stand-in for MqCenUtilsNET, the host's value and data-store helpers; each takes an ADODB Field or a plain value.
using System;
using System.Globalization;
using System.Net;
using System.Text;
using ADODB;
using MqDBTools404;

namespace MqCenUtilsNET
{
    public static class MqCenUtils
    {
        private static object ValueOf(object value)
        {
            Field field = value as Field;
            return field != null ? field.Value : value;
        }

        public static bool IsNullValue(object value)
        {
            value = ValueOf(value);
            return value == null || value is DBNull;
        }

        public static string IfNull(object value)
        {
            return IsNullValue(value) ? "" : Convert.ToString(ValueOf(value), CultureInfo.InvariantCulture);
        }

        public static int IfNullL(object value)
        {
            string text = IfNull(value);
            return text == "" ? 0 : Convert.ToInt32(Convert.ToDouble(text, CultureInfo.InvariantCulture));
        }

        public static DateTime IfNullDate(object value)
        {
            value = ValueOf(value);
            if (IsNullValue(value) || value.ToString() == "")
                return DateTime.MinValue;
            if (value is DateTime)
                return (DateTime)value;
            return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }

        public static DateTime MergeDateAndTime(DateTime date, DateTime time)
        {
            return date.Date + time.TimeOfDay;
        }

        public static CMqDataStore GetDataStore(CMqDataStoreCollection dataStores, cenDataStoreType type)
        {
            int index = Array.IndexOf((int[])dataStores.Keys(), (int)type);
            return index < 0 ? null : ((CMqDataStore[])dataStores.ItemsArray())[index];
        }

        public static int GetNewID(Connection conn, string table, string idField)
        {
            object recordsAffected;
            Recordset rs = conn.Execute("SELECT MAX(" + BracketString(idField) + ") FROM " + BracketString(table), out recordsAffected, 1);
            return IfNullL(rs.Fields[0]) + 1;
        }

        public static string BracketString(string text)
        {
            return "[" + text + "]";
        }

        public static string URLEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }

        // a reversible encoding of this stand-in's own; the Active Directory launcher that reads it is not part of this project
        public static string Encrypt(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }
    }
}
