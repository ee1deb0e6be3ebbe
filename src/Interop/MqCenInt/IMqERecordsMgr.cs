/*
 * COM interface declaration for reading one field value of a record, by record ID and field name,
 * returned as a variant.
 */
using System;
using System.Runtime.InteropServices;

namespace MqCenInt
{
    [ComImport, TypeIdentifier, Guid("5531851A-93A0-488D-AC8F-B2C96C388472")]
    public interface IMqERecordsMgr
    {
        [DispId(0x68030007)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetValueOfField([In] int lngRecordID, [In][MarshalAs(UnmanagedType.BStr)] string strFieldName);
    }
}
