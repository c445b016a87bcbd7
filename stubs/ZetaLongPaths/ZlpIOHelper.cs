// Stand-in for the ZetaLongPaths library (Windows long-path file access), which no registry here serves:
// only the member the handlers call, with '\' read as the directory separator.
using System.IO;

namespace ZetaLongPaths;

public static class ZlpIOHelper
{
    public static bool FileExists(string path) => File.Exists(path.Replace('\\', Path.DirectorySeparatorChar));
}
