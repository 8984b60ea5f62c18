using System.Runtime.InteropServices;

/// @brief Namespace that includes SyncAPI .NET programming library objects.
namespace iAnywhere.SyncApi.Contracts
{
    /// <summary>
    /// A set of filter parameters used for synchronizing email between mail folders.
    /// </summary>
    /// <remarks>
    /// <para><b>Description</b></para>
    /// <para>You can specify a ContractMailFolderFilter object and set it on synchronization filters as well as
    /// backup filters by using the provided methods.</para>
    /// </remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IContractMailFolderFilter))]
    public class ContractMailFolderFilter : IContractMailFolderFilter
    {
        /// Email attachment were filtered
        private bool m_bFilterAttachements;
        /// Message filtered by size of email attachment
        private bool m_bFilterAttachmentSize;
        /// Messages filtered by size
        private bool m_bFilterMailSize;
        /// Read or unread emails
        private bool m_bFilterRead_UnreadMails;
        /// Filtering emails based on Read status (opened or unopened emails)
        private bool m_bFilterReadStatus;
        /// Received in last x number of days
        private bool m_bFilterReceivedDays;
        /// Filter only by emails that contain attachments up to size x
        private int m_nFilterAttachmentSize;
        /// Filter emails received less than x days ago. 0 indicates today.
        private int m_nFilterReceivedDays;
        /// Filter by emails smaller than x
        private int m_nFilterSize;

        /// <summary>
        /// Constructs a ContractMailFolderFilter object.
        /// </summary>
        public ContractMailFolderFilter()
        {
            m_bFilterReadStatus = false;
            // By default only the on/off flags are false. Read-or-unread is true but has no effect
            // while read-status filtering is off.
            m_bFilterRead_UnreadMails = true;
            m_bFilterMailSize = false;
            m_nFilterSize = 0;
            m_bFilterReceivedDays = false;
            m_nFilterReceivedDays = 0;
            m_bFilterAttachements = false;
            m_bFilterAttachmentSize = false;
            m_nFilterAttachmentSize = 0;
        }

        /// <summary>
        /// Constructor for a ContractMailFolderFilter object.
        /// </summary>
        /// <param name="bFilterOnReadStatus">
        /// Flag that specifies whether to filter based on whether emails have been read.
        /// </param>
        /// <param name="bFilterRead_UnreadMails">
        /// Flag that specifies whether to filter based on whether emails are unread.
        /// </param>
        /// <param name="bFilterOnMailSize">
        /// Flag that specifies whether to filter emails based on size of email,
        /// including attachments.
        /// </param>
        /// <param name="nFilterSize">
        /// Maximum size in KB of the email (including attachments) to be synchronized.
        /// </param>
        /// <param name="bFilterOnReceivedDays">
        /// Flag that specifies whether to filter emails based on date received.
        /// </param>
        /// <param name="nFilterReceivedDays">
        /// Maximum time in days that email received can be older than today in order to be synchronized.
        /// </param>
        /// <param name="bFilterAttachments">
        /// Flag that specifies whether to filter emails based on whether the
        /// email contains attachments..
        /// </param>
        /// <param name="bFilterOnAttachmentSize">
        /// Flag that specifies whether to filter emails based on size of the
        /// attachments in the email.
        /// </param>
        /// <param name="nFilterAttachementSize">
        /// Maximum size in KB of the attachment for the attachment (in an email) to be synchronized.
        /// </param>
        public ContractMailFolderFilter(bool bFilterOnReadStatus, bool bFilterRead_UnreadMails, bool bFilterOnMailSize, int nFilterSize, bool bFilterOnReceivedDays, int nFilterReceivedDays, bool bFilterAttachments, bool bFilterOnAttachmentSize, int nFilterAttachementSize)
        {
            // Values are stored exactly as given. Negative sizes or day counts are not checked.
            m_bFilterReadStatus = bFilterOnReadStatus;
            m_bFilterRead_UnreadMails = bFilterRead_UnreadMails;
            m_bFilterMailSize = bFilterOnMailSize;
            m_nFilterSize = nFilterSize;
            m_bFilterReceivedDays = bFilterOnReceivedDays;
            m_nFilterReceivedDays = nFilterReceivedDays;
            m_bFilterAttachements = bFilterAttachments;
            m_bFilterAttachmentSize = bFilterOnAttachmentSize;
            m_nFilterAttachmentSize = nFilterAttachementSize;
        }

        /// <summary>Flag that determines whether filters out unread emails.</summary>
        /// <value>
        /// True - filters unread emails.
        /// </value>
        public bool FilterOnReadStatus
        {
            get
            {
                return m_bFilterReadStatus;
            }
            set
            {
                m_bFilterReadStatus = value;
            }
        }

        /// <summary>
        /// Indicates whether the filter is set to read or unread emails.
        /// </summary>
        /// <value>
        /// <para>
        /// True - opened emails are filtered for synchronization or backup.
        /// If FilterOnReadStatus is set to False, the filter is not applied.  
        /// </para>
        /// <para>
        /// False - unopened emails are filtered for synchronization or backup.
        /// If FilterOnReadStatus is set to False, the filter is not applied.
        /// </para>
        /// </value>
        public bool FilterReadOrUnreadEmails
        {
            // Takes effect only together with FilterOnReadStatus. On its own it selects nothing.
            get
            {
                return m_bFilterRead_UnreadMails;
            }
            set
            {
                m_bFilterRead_UnreadMails = value;
            }
        }

        /// <summary>
        /// Determines if a filter is set for a email size. 
        /// </summary>
        /// <value> 
        /// True - filters on email size 
        /// </value>
        public bool FilterOnEmailSize
        {
            get
            {
                return m_bFilterMailSize;
            }
            set
            {
                m_bFilterMailSize = value;
            }
        }

        /// <summary>Filter by the maximum email size, in Kilobytes.</summary>
        public int FilterEmailSize
        {
            // Given in kilobytes. It applies only when FilterOnEmailSize is true.
            get
            {
                return m_nFilterSize;
            }
            set
            {
                m_nFilterSize = value;
            }
        }

        /// <summary>
        /// Determines whether emails are filtered according to number of days since they are received.
        /// </summary>
        /// <value>
        /// True - filter emails according to amount of time since they were received.
        /// False - emails filtered according to number of days received.
        /// </value>
        public bool FilterOnReceivedDays
        {
            get
            {
                return m_bFilterReceivedDays;
            }
            set
            {
                m_bFilterReceivedDays = value;
            }
        }

        /// <summary>
        /// If FilterOnReceivedDays is True, the number of days between today and the time they are received.
        /// </summary>
        public int FilterReceivedDays
        {
            // Zero means today. It applies only when FilterOnReceivedDays is true.
            get
            {
                return m_nFilterReceivedDays;
            }
            set
            {
                m_nFilterReceivedDays = value;
            }
        }

        /// <summary>
        /// Determines whether emails are filtered according to the presence of attachments.
        /// </summary>
        /// <value>
        /// True - include emails with attachments only.
        /// </value>
        public bool FilterAttachments
        {
            get
            {
                return m_bFilterAttachements;
            }
            set
            {
                m_bFilterAttachements = value;
            }
        }

        /// <summary>Determines whether emails are filtered according to attachment size.</summary>
        /// <value>
        /// True - filters emails according to attachment size.
        /// </value>
        public bool FilterOnAttachmentSize
        {
            get
            {
                return m_bFilterAttachmentSize;
            }
            set
            {
                m_bFilterAttachmentSize = value;
            }
        }

        /// Size in KB of the maximum attachment size for an email filter.
        public int FilterAttachmentSize
        {
            // Given in kilobytes. It applies only when FilterOnAttachmentSize is true.
            get
            {
                return m_nFilterAttachmentSize;
            }
            set
            {
                m_nFilterAttachmentSize = value;
            }
        }
    };
}
