/*
 * COM interface declaration for the application object. It exposes the server location, the
 * project collection, the current project and the data stores, and opens a project passed as a
 * variant with an optional server-files flag.
 */
using System;
using System.Runtime.InteropServices;

namespace MqCenX20
{
    [ComImport, Guid("0D8123F1-489E-4157-BB07-1024C1CF38F9"), TypeIdentifier]
    public interface _IMqCenApp
    {
        string ServerLocation { [DispId(0x68030006)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        CMqProjectCollection Projects { [DispId(0x68030004)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x6003000A)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CMqProject OpenProject([MarshalAs(UnmanagedType.Struct), In, Out] ref object Project, [In, Optional, Out] ref bool fServerFiles);
        CMqProject CurrentProject { [DispId(0x68030000)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        MqDBTools404.CMqDataStoreCollection DataStores { get; }
    }
}
