using System.IO;
using System.Reflection;

namespace RalsaZo.Library
{
    public static class IO
    {
        public static string GetExecutableFolderPath(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>The path of <paramref name="relativePath"/> under the assembly's folder; with
        /// <paramref name="isDirectory"/> the folder it names is created when missing.</summary>
        public static string GetFullPathFromRelative(Assembly assembly, string relativePath, bool isDirectory = true)
        {
            string path = Path.Combine(GetExecutableFolderPath(assembly), relativePath.Replace('\\', Path.DirectorySeparatorChar));
            if (isDirectory)
                Directory.CreateDirectory(path);
            return path;
        }
    }
}
