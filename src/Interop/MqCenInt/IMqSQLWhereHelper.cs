/*
 * COM interface declaration whose single method formats a value as text for a SQL WHERE clause,
 * given its data type, provider type and a choice-field flag.
 */
using System;
using System.Runtime.InteropServices;

namespace MqCenInt
{
    [ComImport, Guid("E87F8B72-2604-4710-A49B-A9747BDB2623"), TypeIdentifier]
    public interface IMqSQLWhereHelper
    {
        [DispId(0x60030002)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string FormatValue([In][MarshalAs(UnmanagedType.BStr)] string strValue, [In] int lngDataType, [In] int lngExecuterProviderType, [In] bool fChoiceFieldsByValue);
    }
}
