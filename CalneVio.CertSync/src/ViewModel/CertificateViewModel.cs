/*
 * Holds the display fields of one certificate list entry. The issued-to, issued-by and expiry text
 * are fixed by the constructor and exposed read-only. The two image paths, the description and the
 * validity dates are plain settable properties. The class does not derive from ViewModelBase and
 * raises no change notifications.
 */
using CalneVio.Common.ViewModel;

//This class represents the definition of a certificate
//Will be an array of these when certificate control is binded.

namespace CalneVio.CertSync.ViewModel
{
    internal class CertificateViewModel
    {
        #region Local Class Objects

        private string _IssuedTo;
        private string _IssuedBy;
        private string _ExpiryDate;

        private string _CertSyncListItemImage;
        private string _ExpiryImage;

        #endregion

        #region Constructor

        /// <summary>
        /// Values are stored exactly as given, with no null or format checks, and the expiry date
        /// is kept as ready-made text.
        /// </summary>
        public CertificateViewModel(string IssuedTo, string IssuedBy, string ExpiryDate)
        {
            _IssuedTo = IssuedTo;
            _IssuedBy = IssuedBy;
            _ExpiryDate = ExpiryDate;
        }

        #endregion

        #region Get Variables

        public string IssuedTo
        {
            get
            {
                return _IssuedTo;
            }
        }

        public string IssuedBy
        {
            get { return _IssuedBy; }
        }

        public string ExpiryDate
        {
            get { return _ExpiryDate; }
        }

        #endregion

        #region Get & Set Variables

        public string CertSyncListItemImage
        {
            get { return _CertSyncListItemImage; }
            set { _CertSyncListItemImage = value; }
        }

        public string ExpiryImage
        {
            get { return _ExpiryImage; }
            set { _ExpiryImage = value; }
        }

        #endregion

        public string CertDescription { get; set; }
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
    }
}
