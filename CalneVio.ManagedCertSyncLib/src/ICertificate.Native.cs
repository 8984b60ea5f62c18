using System;
using System.Security.Cryptography.X509Certificates;

namespace CalneVio.CertSync
{
    /// <summary>
    /// The native half of ICertificate: the engine's certificate, its marks for the device and the settings that
    /// go to the device with it.
    /// </summary>
    public unsafe partial class ICertificate
    {
        private CertificateData Data
        {
            get { return _certificate->Data; }
        }

        /// <summary>CertificateOverallStatus: 1 good inside its validity period, 2 bad outside it.</summary>
        public int GetOverallStatus()
        {
            DateTime now = DateTime.Now;
            return now >= Data.X509.NotBefore && now <= Data.X509.NotAfter ? 1 : 2;
        }

        public string GetSubjectDisplayName() { return Data.X509.GetNameInfo(X509NameType.SimpleName, false); }

        public string GetSubjectCommonName() { return Data.X509.GetNameInfo(X509NameType.SimpleName, false); }

        public string GetIssuerDisplayName() { return Data.X509.GetNameInfo(X509NameType.SimpleName, true); }

        public string GetLabel() { return Data.Label ?? GetSubjectDisplayName(); }

        public string GetSourceDetails() { return Data.Source; }

        public bool IsOnDevice() { return Data.OnDevice; }

        public bool IsUndeletable() { return Data.Undeletable; }

        public bool IsMarkedForAdditionToDevice() { return Data.MarkedForAddition; }

        public bool IsMarkedForDeletionFromDevice() { return Data.MarkedForDeletion; }

        public bool CanShowCertificate() { return Data.X509 != null; }

        public int GetSecurityLevel() { return Data.SecurityLevel; }

        public int GetSyncFailError() { return Data.SyncFailError; }

        /// <summary>The addresses the certificate names; the first is kept for FirstAssociatedEmail.</summary>
        public string[] GetAssociatedEmailAddresses()
        {
            string[] addresses = Data.EmailAddresses;
            _associatedEmail = addresses.Length > 0 ? addresses[0] : null;
            return addresses;
        }

        public string[] GetOtherEmailAddresses() { return Data.OtherEmailAddresses.ToArray(); }

        // The settings below go to the device with the certificate on the next sync.
        public void SetLabel(string label) { Data.Label = label; Data.Changed = true; }

        public void SetSecurityLevel(int level) { Data.SecurityLevel = level; Data.Changed = true; }

        public void AddOtherEmailAddress(string address) { Data.OtherEmailAddresses.Add(address); Data.Changed = true; }

        public void DeleteOtherEmailAddress(string address) { Data.OtherEmailAddresses.Remove(address); Data.Changed = true; }

        public void Show(uint windowHandle)
        {
            X509Certificate2UI.DisplayCertificate(Data.X509, new IntPtr(windowHandle));
        }

        /// <summary>Checked: on the device or marked for it; unchecked: off the device or marked for removal.</summary>
        private void SetChecked(bool value)
        {
            Data.MarkedForAddition = value && !IsOnDevice();
            Data.MarkedForDeletion = !value && IsOnDevice();
            _isChecked = value;
            OnPropertyChanged("IsChecked");
        }
    }
}
