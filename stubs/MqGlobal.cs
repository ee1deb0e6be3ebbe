// Stand-in for MqGlobal, the host's shared enumerations; only the values this plug-in reads.
namespace MqGlobal
{
    public enum MS_HR_INTEGRATION_TOOL_SETTINGS
    {
        EXT_HD_PROJECT_NAME = 410,
        EXT_CM_PROJECT_NAME = 411,
        EXT_VIT_PATH = 412,
        EXT_VIT_USER = 413,
        EXT_VIT_PWD = 414
    }

    public enum PROJECT_ID
    {
        MS_RESOURCE = 15,
        MS_ACTIONS = 16
    }
}
