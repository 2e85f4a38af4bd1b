// Stand-in for FileUtils of the maker's common library, which can't be had here: deletes that
// are tried again when a file is briefly in use.
using System.IO;
using System.Threading;

namespace ZALRELIN.Common
{
    public static class FileUtils
    {
        private const int RetryDelayMilliseconds = 200;

        /// <summary>
        /// Deletes the file, trying up to the given number of times; true when it is gone.
        /// </summary>
        public static bool SafeDeleteFile(string path, int tryTimes)
        {
            for (int i = 0; i < tryTimes; i++)
            {
                try
                {
                    File.Delete(path);
                    return true;
                }
                catch (IOException)
                {
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }
            return !File.Exists(path);
        }

        /// <summary>
        /// Deletes the folder, trying up to the given number of times; true when it is gone.
        /// </summary>
        public static bool SafeDeleteDirectory(string path, bool recursive, int tryTimes)
        {
            for (int i = 0; i < tryTimes && Directory.Exists(path); i++)
            {
                try
                {
                    Directory.Delete(path, recursive);
                }
                catch (IOException)
                {
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }
            return !Directory.Exists(path);
        }
    }
}
