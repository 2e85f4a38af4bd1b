// Stand-in for IMutableDriveInfo of the maker's MTP library, which can't be had here. It is named
// only in IMTPDrives' signature, so it stays empty.
namespace ZALRELIN.Device
{
    public interface IMutableDriveInfo
    {
    }
}
