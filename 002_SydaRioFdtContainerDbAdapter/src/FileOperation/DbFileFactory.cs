/*
 * Picks how a database file path is handled. Only a path on a fixed local drive gets a
 * LocalDbFile. Every other path gets a RemoteDbFile: UNC paths, paths that cannot be parsed as an
 * absolute URI, paths with no root, and paths on removable or network drives. A null path throws
 * ArgumentNullException and an empty one throws ArgumentException.
 */
using System;
using System.IO;
using System.Linq;

namespace SydaRio.FdtContainer.DbAdapter.FileOperation
{
    internal static class DbFileFactory
    {
        public static IDbFile CreateDbFileOperation(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                if (path == null)
                {
                    throw new ArgumentNullException(nameof(path));
                }
                // The message passed here is the parameter name "path".
                throw new ArgumentException(nameof(path));
            }

            if (IsInLocalDrive(path))
            {
                return new LocalDbFile(path);
            }
            else
            {
                return new RemoteDbFile(path);
            }
        }

        private static bool IsInLocalDrive(string path)
        {
            Uri uri;
            try
            {
                // A relative path such as "data\\p.db" fails to parse as an absolute URI and is
                // therefore treated as remote.
                uri = new Uri(path);
            }
            catch (Exception)
            {
                return false;
            }

            if (uri.IsUnc)
            {
                return false;
            }

            // For "c:\\Proj\\a.db" the root is "c:\\", which matches the drive name "C:\\" because
            // the comparison ignores case.
            string driveName = Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(driveName))
            {
                return false;
            }

            return DriveInfo.GetDrives().Any(d => DriveMatch(d, driveName));
        }

        private static bool DriveMatch(DriveInfo info, string name)
        {
            // Only DriveType.Fixed counts, so mapped network drives and removable drives are
            // routed to RemoteDbFile.
            return (info.DriveType == DriveType.Fixed && string.Compare(name, info.Name, StringComparison.CurrentCultureIgnoreCase) == 0);
        }
    }
}
