/*
 * Ensures a trailing platform separator and can double backslashes, e.g. on Windows C:\data
 * becomes C:\data\ and, escaped, C:\\data\\.
 */
using System.IO;

namespace Evvinor.Utility.Basic
{
	public static class DirectoryPath
	{
        public static string GetWithSeparator(string path, bool escape)
        {
            path = path.EndsWith($"{Path.DirectorySeparatorChar}") ? path : $"{path}{Path.DirectorySeparatorChar}";
            if (escape) { path = path.Replace("\\", "\\\\"); }
            return path;
        }
	}
}
