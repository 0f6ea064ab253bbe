using System.Runtime.InteropServices;
using System.Text;

namespace FileExchangeService2015
{
    /// <summary>
    /// Turns a path on a mapped network drive into its UNC path, so the service account, which
    /// does not see the user's drive mappings, can still reach the folder.
    /// </summary>
    public static class MappedDriveResolver
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// "X:\in" on a drive X: mapped to \\server\share gives "\\server\share\in". A path on a
        /// local drive, or one that has no drive letter, comes back unchanged.
        /// </summary>
        public static string ResolveToUNC(string path)
        {
            if (path == null || path.Length < 2 || path[1] != ':' || !char.IsLetter(path[0])) return path;

            StringBuilder remoteName = new StringBuilder(1024);
            int length = remoteName.Capacity;
            if (WNetGetConnection(path.Substring(0, 2), remoteName, ref length) != 0) return path;
            return remoteName.ToString().TrimEnd('\\') + path.Substring(2);
        }
    }
}
