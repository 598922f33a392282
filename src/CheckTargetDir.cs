/*
 * Prepares an install folder so only Administrators and LocalSystem have full control, Users get
 * read and execute, and the current user is owner, then empties it. Check creates or opens the
 * folder and rejects it if it is a reparse point or not a directory. It then applies the same ACL
 * to every subfolder and finally deletes everything beneath it. Both recursive walks stop at the
 * first reparse point they meet and pass its message up unchanged. An empty string means success;
 * any other return is a failure text.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using FileAttributes = System.IO.FileAttributes;

namespace Obmevel.Setup.Actions
{
    public class CheckTargetDir
    {
        /// <summary>
        /// Walks subfolders depth-first, giving each a fresh ACL from CreateSecurity before
        /// descending into it; folders secured before a reparse point is found keep their new ACL.
        /// </summary>
        private static string SetFoldersSecurity(Session session, string nextDir)
        {
            var dir = new DirectoryInfo(nextDir);
            foreach (var subDir in dir.GetDirectories())
            {
                // The reparse check comes before the ACL, so a linked folder's target outside the
                // install folder is neither changed nor descended into.
                var dirInfo = new DirectoryInfo(subDir.FullName);
                if ((dirInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                {
                    session.Log(dirInfo.FullName + " is a reparse point!");
                    return dirInfo.FullName + " is a reparse point!";
                }
                subDir.SetAccessControl(CreateSecurity());

                session.Log("TM: updated folder: " + dirInfo.FullName);
                // A non-empty result from any depth ends this loop, so later siblings are left
                // untouched.
                var result = SetFoldersSecurity(session, dirInfo.FullName);
                if (result.Length != 0)
                    return result;
            }
            return String.Empty;
        }

        /// <summary>
        /// Empties nextDir but keeps the folder itself: each subfolder is emptied recursively, then
        /// removed, and the files of nextDir are deleted last.
        /// </summary>
        private static string ClearFolders(Session session, string nextDir)
        {
            var dir = new DirectoryInfo(nextDir);
            foreach (var subDir in dir.GetDirectories())
            {
                if ((subDir.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                {
                    session.Log("TM: " + subDir.FullName + " is a reparse point!");
                    return "TM: " + subDir.FullName + " is a reparse point!";
                }

                var result = ClearFolders(session, subDir.FullName);
                if (result.Length != 0)
                    return result;

                // The non-recursive Delete only works because the recursive call has just emptied
                // this folder; an IOException here is not caught and reaches Check's caller.
                subDir.Delete();
            }

            foreach (var file in dir.GetFiles())
            {
                file.Delete();
                session.Log("TM: deleted file: " + file.FullName);
            }

            session.Log("TM: cleared folder: " + nextDir);
            return String.Empty;
        }

        /// <summary>
        /// ObjectInherit and ContainerInherit make all three rules flow down to files and
        /// subfolders created later.
        /// </summary>
        private static DirectorySecurity CreateSecurity()
        {
            FileSystemAccessRule adminRestrictions =
                new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                                        FileSystemRights.FullControl,
                                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                        PropagationFlags.None, AccessControlType.Allow);

            FileSystemAccessRule systemRestrictions =
                new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                                        FileSystemRights.FullControl,
                                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                        PropagationFlags.None, AccessControlType.Allow);
            FileSystemAccessRule allRestrictions =
                new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                        FileSystemRights.ReadAndExecute,
                                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                        PropagationFlags.None, AccessControlType.Allow);
            DirectorySecurity security = new DirectorySecurity();
            security.AddAccessRule(adminRestrictions);
            security.AddAccessRule(systemRestrictions);
            security.AddAccessRule(allRestrictions);
            security.SetOwner(WindowsIdentity.GetCurrent().User);
            // Blocks rules inherited from the parent and drops the existing inherited ones, so
            // only the three rules above remain.
            security.SetAccessRuleProtection(true, false);
            return security;
        }

        /// <summary>
        /// Returns an empty string on success, otherwise a message; exceptions after the creation
        /// step, such as from SetAccessControl or deletion, are not caught here.
        /// </summary>
        public static string Check(string productDir, Session session)
        {

            if (productDir.Length == 0)
                return "Unknown directory";

            try
            {
                // The security argument only applies when the folder is newly created; an existing
                // folder keeps its ACL, which is why the ACL is set again below.
                Directory.CreateDirectory(productDir, CreateSecurity());
            }
            catch (UnauthorizedAccessException ex)
            {
                return ex.Message;
            }
            catch (IOException ex)
            {
                return ex.Message;
            }

            var dirInfo = new DirectoryInfo(productDir);
            if ((dirInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
            {
                session.Log("TM: " + productDir + " is a reparse point!");
                return productDir + " is a reparse point!";
            }
            if ((dirInfo.Attributes & FileAttributes.Directory) != FileAttributes.Directory)
            {
                session.Log("TM: " + productDir + " is not a folder!");
                return "TM: " + productDir + " is not a folder!";
            }
            // The root gets the ACL before its subtree, and all ACLs are set before anything is
            // deleted.
            dirInfo.SetAccessControl(CreateSecurity());

            var result = SetFoldersSecurity(session, productDir);
            if (result.Length != 0)
                return result;
            result = ClearFolders(session, productDir);
            return result;
        }
    }
}
