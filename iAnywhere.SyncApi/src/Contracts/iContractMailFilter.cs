/*
 * Models mail filtering for a contract as one folder filter per folder (inbox, sent and drafts),
 * each pairing Boolean switches with Int32 limits for read status, size, age and attachments.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.Contracts
{
    public interface IContractMailFolderFilter
    {
        Boolean FilterOnReadStatus { get; set; }    
        Boolean FilterReadOrUnreadEmails { get; set; }
    
        Boolean FilterOnEmailSize { get; set; }
        Int32 FilterEmailSize { get; set; }

        Boolean FilterOnReceivedDays { get; set; }
        Int32 FilterReceivedDays { get; set; }

        Boolean FilterAttachments { get; set; }
        Boolean FilterOnAttachmentSize { get; set; }
        Int32 FilterAttachmentSize { get; set; }
    }

    public interface IContractMailFilter
    {
        /// <summary>
        /// All three folder properties are typed as the concrete ContractMailFolderFilter class
        /// rather than the IContractMailFolderFilter interface, so callers must pass that class.
        /// </summary>
        ContractMailFolderFilter   InboxFolder { get; set; }
        ContractMailFolderFilter SentFolder { get; set; }
        ContractMailFolderFilter DraftsFolder { get; set; }
    }
}
