/*
 * Adds read and write access for everyone to a file that already exists. On Windows this is an
 * allow rule for the world SID; elsewhere it is the Unix mode bits.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Utility
{
    public static class FilePermissions
    {
        /// <summary>
        /// Gives everyone read and write access to the file. A path whose file does not exist is left alone.
        /// </summary>
        public static void GrantEveryoneAccess(string path)
        {
            var file = new FileInfo(path);

            // A missing file is skipped rather than created.
            if (!file.Exists)
            {
                return;
            }

            if (OperatingSystem.IsWindows())
            {
                var security = file.GetAccessControl();
                // The new rule is added alongside the existing rules, and none of them is removed.
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                FileSystemRights.Read | FileSystemRights.Write,
                                                                AccessControlType.Allow));
                file.SetAccessControl(security);
            }
            else
            {
                // The bitwise OR keeps bits already set, such as execute bits, so a 0600 file
                // becomes 0666 and a 0700 file becomes 0766.
                file.UnixFileMode |= UnixFileMode.UserRead | UnixFileMode.UserWrite |
                                     UnixFileMode.GroupRead | UnixFileMode.GroupWrite |
                                     UnixFileMode.OtherRead | UnixFileMode.OtherWrite;
            }
        }
    }
}
