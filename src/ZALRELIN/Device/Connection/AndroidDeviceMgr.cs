using Microsoft.Win32;
using System.Security.Permissions;
using ZALRELIN.Device.Connection.Config;
using ZALRELIN.Device.Driver;
using ZALRELIN.Device.Connection.ToolTask;

namespace ZALRELIN.Device.Connection
{
    public partial class AndroidDeviceMgr
    {

    }
}
