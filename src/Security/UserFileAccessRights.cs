using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ADBulkContacts.Common.Security
{
    /// <summary>
    /// Reads a file's access rules for the current Windows user and the groups it belongs to.
    /// </summary>
    public class UserFileAccessRights
    {
        private readonly bool _allowModify;
        private readonly bool _denyModify;

        public UserFileAccessRights(string path)
        {
            var identity = WindowsIdentity.GetCurrent();
            var identities = new List<IdentityReference>(identity.Groups) { identity.User };
            var rules = File.GetAccessControl(path).GetAccessRules(true, true, typeof(SecurityIdentifier));
            foreach (FileSystemAccessRule rule in rules)
            {
                if (!identities.Contains(rule.IdentityReference))
                    continue;
                if (rule.AccessControlType == AccessControlType.Deny)
                    _denyModify |= (rule.FileSystemRights & FileSystemRights.Modify) != 0;
                else
                    _allowModify |= (rule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify;
            }
        }

        /// <summary>
        /// True when modify rights are allowed and no rule denies any of them.
        /// </summary>
        public bool canModify()
        {
            return _allowModify && !_denyModify;
        }
    }
}
