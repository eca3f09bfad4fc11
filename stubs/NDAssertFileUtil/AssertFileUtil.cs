// Stand-in for the maker's file helper NDAssertFileUtil, which can't be had here: a small working
// replacement with the two members that src/ calls, over System.IO.
using System.IO;

namespace NDAssertFileUtil
{
    public static class AssertFileUtil
    {
        public static bool FileIsExit(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The file's text, or null when it can't be read.
        /// </summary>
        public static string ReadAllText(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return null;
            }
            catch (System.UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
