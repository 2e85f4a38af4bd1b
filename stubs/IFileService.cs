// Stand-in for IFileService of the maker's MTP library, which can't be had here. It is named
// only in IMTPConnection's signature, so it stays empty.
namespace ZALRELIN.Device
{
    public interface IFileService
    {
    }
}
