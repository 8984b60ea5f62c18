/*
 * Reports whether the current Windows identity is in the built-in Administrators role, checked
 * afresh on each read.
 */
using System.Security.Principal;

namespace Torrora.Common.Utilities
{
    public static class SystemUser
    {
        public static bool HasAdminAccess
        {
            get
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
