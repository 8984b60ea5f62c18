using System;
using System.Security.Principal;
using System.DirectoryServices;
using System.Text;

namespace CalneVio.DiagnosticsReport.Model
{
    /// <summary>
    /// Current Windows user split into domain and name, with mail, display name and department
    /// filled in from Active Directory.
    /// </summary>
    public class TorroraUserInformation
    {
        public string UserName { get; private set; }
        public string Domain { get; private set; }
        public bool IsFullyInitialized { get; private set; }
        public string EmailAddress { get; private set; }
        public string DisplayName { get; private set; }
        public string Department { get; private set; }

        /// <summary>
        /// Does the current user belong to the development team?
        /// </summary>
        public bool IsDevelopmentTeamMember
        {
            get
            {
                // Always false, so the development-team destination is never offered.
                return false;
            }
        }

        public TorroraUserInformation()
        {
            string fullNameWithDomain = WindowsIdentity.GetCurrent().Name;

            // Extract domain\username
            string[] parts = fullNameWithDomain.Split(@"\".ToCharArray());
            Domain = parts[0];
            UserName = parts[1];
            IsFullyInitialized = false;

            RetrieveInformationFromAD();
        }

        /// <summary>
        /// Retrieves information from Active Directory
        /// </summary>
        private void RetrieveInformationFromAD()
        {
            // Any failure, including a missing directory or a missing attribute, leaves
            // IsFullyInitialized false.
            try
            {
                // Get the RootDSE object + get the default naming context to construct the LDAP path
                DirectoryEntry rootDSE = new DirectoryEntry(@"LDAP://RootDSE");
                String adWorldhostname = rootDSE.Properties["defaultNamingContext"].Value.ToString();

                // Query LDAP
                DirectoryEntry adWorldRoot = new DirectoryEntry(@"LDAP://" + adWorldhostname);
                DirectorySearcher searcher = new DirectorySearcher(adWorldRoot)
                {
                    Filter = String.Format("(&(objectClass=user)(sAMAccountName={0}))", EscapeLdapFilterValue(UserName)),
                    PropertiesToLoad = { "cn", "mail", "department" }
                };

                SearchResult result = searcher.FindOne();
                // The fields are reset before the lookup result is read, so a user who is not
                // found ends with empty strings, not null.
                EmailAddress = "";
                DisplayName = "";
                Department = "";

                if (result != null)
                {
                    // A user found without one of these attributes throws here and lands in the
                    // catch, leaving the remaining fields unset.
                    EmailAddress = result.Properties["mail"][0] as String;
                    DisplayName = result.Properties["cn"][0] as String;
                    Department = result.Properties["department"][0] as String;
                }

                // Also set when no matching user was found, with every field left empty.
                IsFullyInitialized = true;
            }
            catch (Exception) //If a user has no e-mail address assigned, this results in a DirectoryServicesCOMException or any other exception really.
            {
                IsFullyInitialized = false;
            }
        }

        /// <summary>
        /// Escapes the characters that have a special meaning in an LDAP search filter
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Each special character becomes a backslash and its two hex digits, for example '*'
            // becomes \2a.
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }
    }
}
