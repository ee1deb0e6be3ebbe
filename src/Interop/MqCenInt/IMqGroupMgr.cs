/*
 * COM interface declaration for a group manager that is initialized with a users data store and
 * returns groups, either all of them or those of a given user, as a variant.
 */
using System;
using System.Runtime.InteropServices;

namespace MqCenInt
{
    [ComImport, TypeIdentifier, Guid("CAE16113-36D6-4720-BB85-80CB39C119B8")]
    public interface IMqGroupMgr
    {
        [DispId(0x60030002)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetGroups([In] bool blnGetAllGroups, [In][MarshalAs(UnmanagedType.Struct), Optional] object User, [In][MarshalAs(UnmanagedType.Struct), Optional] ref object arrGroupIDs);
        [DispId(0x60030003)]
        void Initialize([In][MarshalAs(UnmanagedType.IDispatch)] object objUsersDS);
    }
}
