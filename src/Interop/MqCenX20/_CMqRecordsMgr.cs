/*
 * COM interface declaration for adding and updating records from a record information string. Add
 * returns an int. Update takes the record ID by reference, can URL-decode the values when asked,
 * and reports success as a bool.
 */
using System.Runtime.InteropServices;

namespace MqCenX20
{
    [ComImport, Guid("A9D9C9F3-13F1-11D5-9798-0001032347A0"), TypeIdentifier]
    public interface _CMqRecordsMgr
    {
        [DispId(0x60030005)]
        int Add([In, Out, Optional, MarshalAs(UnmanagedType.BStr)] ref string strRecordInformation,
                [In, Out, Optional, DefaultParameterValue(false)] ref bool blnUrlDecode,
                [In] bool blnConvertFieldValuesToUTF16ForSave = false);

        [DispId(0x60030006)]
        bool Update([In, Out, MarshalAs(UnmanagedType.BStr)] ref string strRecordInformation,
                    [In, Out] ref int lngRecordID,
                    [In, Out, Optional, DefaultParameterValue(false)] ref bool blnUrlDecode,
                    [In] bool blnConvertFieldValuesToUTF16ForSave = false);
    }
}
