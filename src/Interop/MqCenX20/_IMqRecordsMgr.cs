/*
 * Declares the imported COM dual interface of a record manager, so managed code can call Update
 * and GetInfo either through the vtable or through IDispatch by these dispatch IDs.
 */
using System;
using System.Runtime.InteropServices;

using MqUtilsNET;
using MqCenX20;

namespace MqCenX20
{
    [GuidAttribute("32019109-E076-4281-BDF7-D872D0E401C6"), ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]

   /// <summary>Record manager service.</summary>
   public interface _IMqRecordsMgr
   {
        /// <summary>
        /// Each omitted flag goes out as false, and VariantBool marshalling sends true as -1 and
        /// false as 0; because of ref, the caller's record text, ID and blnRecordUpdated variables
        /// may be rewritten by the call.
        /// </summary>
        [DispId(1610809347)]
        bool Update(ref System.String strRecordInformations, ref int lngRecordID, 
                    [Optional, MarshalAs(UnmanagedType.VariantBool), DefaultParameterValueAttribute(false)]
                    ref bool blnUrlDecode, [Optional, MarshalAs(UnmanagedType.VariantBool), DefaultParameterValueAttribute(false)]
                    bool blnConvertFieldValuesToUTF16ForSave,
                    [Optional, MarshalAs(UnmanagedType.VariantBool), DefaultParameterValueAttribute(false)]
                    bool blnOnlyUpdateIfChanged,
                    [Optional, MarshalAs(UnmanagedType.VariantBool), DefaultParameterValueAttribute(false)]
                    ref bool blnRecordUpdated);

        [DispId(1610809352)]
        String GetInfo(ref int lngRecordID, ref System.String strFieldsName, [Optional] System.String strConditionFieldName, 
                       [Optional] Object varConditionValue);
    };  // _IMqRecordsMgr
}
