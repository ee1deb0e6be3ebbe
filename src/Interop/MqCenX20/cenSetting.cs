/*
 * Lists setting identifiers for COM interop with explicit integer values; the numbers are not
 * contiguous, so each member must keep its stated value.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Runtime.Remoting;

using MqCenX20;
using MqUtilsNET;

using Microsoft.Win32;

namespace MqCenX20
{
    [Guid("E8C8E1B7-F0AA-11D4-9773-0001032347A0")]
    public enum cenSetting
    {
        cenMonitorInterval = 1,
        cenSendShutdownMessage = 2,
        cenBackupFilesWhenReplacing = 3,  
        cenSMTPserver = 4,                
        cenTimeoutInterval = 6,           
        cenDeleteAttachments = 301
    }
}
