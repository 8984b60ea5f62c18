using System.Runtime.InteropServices;

namespace iAnywhere.SyncApi.Contracts
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof (IContractMailFilter))]
    public class ContractMailFilter : IContractMailFilter
    {
        private ContractMailFolderFilter m_cmfDraftsFolder;
        private ContractMailFolderFilter m_cmfInboxFolder;
        private ContractMailFolderFilter m_cmfSentFolder;

        /// <summary>
        /// Each folder starts with its own default filter, so the getters return non-null until a
        /// caller assigns null through a setter, which stores it without a check.
        /// </summary>
        public ContractMailFilter()
        {
            m_cmfInboxFolder = new ContractMailFolderFilter();
            m_cmfSentFolder = new ContractMailFolderFilter();
            m_cmfDraftsFolder = new ContractMailFolderFilter();
        }

        #region IContractMailFilter Members

        public ContractMailFolderFilter InboxFolder
        {
            get { return m_cmfInboxFolder; }
            set { m_cmfInboxFolder = value; }
        }

        public ContractMailFolderFilter SentFolder
        {
            get { return m_cmfSentFolder; }
            set { m_cmfSentFolder = value; }
        }

        public ContractMailFolderFilter DraftsFolder
        {
            get { return m_cmfDraftsFolder; }
            set { m_cmfDraftsFolder = value; }
        }

        #endregion
    }
}
