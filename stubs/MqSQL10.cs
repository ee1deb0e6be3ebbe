// Stand-in for MqSQL10, the host's SQL helpers: values formatted as SQLite literals.
using System;

namespace MqSQL10
{
    public class MqParserItem
    {
    }

    public class CMqSQLWhereHelperClass : MqCenInt.IMqSQLWhereHelper
    {
        public string FormatValue(string strValue, int lngDataType, int lngExecuterProviderType, bool fChoiceFieldsByValue)
        {
            switch (lngDataType)
            {
                case 8:
                    return "'" + DateTime.Parse(strValue).ToString("yyyy-MM-dd") + "'";
                case 101:
                    return "'" + DateTime.Parse(strValue).ToString("HH:mm:ss") + "'";
                default:
                    return "'" + strValue.Replace("'", "''") + "'";
            }
        }
    }
}
