/*
 * Pairs a native CertificateServer pointer, stored at construction and handed back unchanged by
 * getCertificateServer, with managed copies of one server's settings. Only the Name and Url
 * setters raise PropertyChanged; every other property stores its value silently, so views bound to
 * those properties refresh only when someone raises the event for them. UIRefreshLastUpdateTime is
 * the one shown way to announce a change of update time, since setting LastSuccessfulUpdate
 * notifies nobody.
 */
using System;
using CalneVio.Services.Device.DatabaseAPI;
using System.ComponentModel;
using log4net;
using CalneVio.Services.Logging;

namespace CalneVio.CertSync
{
    public partial class CertServer : INotifyPropertyChanged
    {
        /// <summary>
        /// Held as given for the lifetime of this object; nothing here checks it for null or
        /// dereferences it.
        /// </summary>
        unsafe CertificateServer* _certificateServer;
        string m_name;
        string m_url;
        int m_uid;
        bool m_serverAvailable;
        DateTime m_lastSuccessfulUpdate;
        string m_baseQuery;
        int m_port;
        int m_authType;
        int m_connectionType;
        bool m_crawlServer;
        bool m_isCheckedForSearch;
        int m_serverType;
        string m_username;
        string m_password;

        unsafe LdapCertificateServer* ldapServer;
        public unsafe CertServer(CertificateServer* certificateServer)
        {
            _certificateServer = certificateServer;
        }
        public unsafe CertificateServer* getCertificateServer()
        {
            return _certificateServer;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raising with no subscribers is a no-op because of the null check; the event name passed
        /// in is forwarded untouched, so a misspelt name just notifies listeners of a property that
        /// does not match.
        /// </summary>
        public void OnPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Raises the notification under the name "LastUpdateTime" rather than
        /// LastSuccessfulUpdate, so listeners keyed on that name re-read after callers update the
        /// time.
        /// </summary>
        public void UIRefreshLastUpdateTime()
        {
            OnPropertyChanged("LastUpdateTime");
        }
    
        /// <summary>
        /// The setter notifies on every assignment, even when the new value equals the old one.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                OnPropertyChanged("Name");
            }
        }
    
        public string Url
        {
            get
            {
                return m_url;
            }
            set
            {
                m_url = value;
                OnPropertyChanged("Url");
            }
        }
    
        /// <summary>
        /// From here on the properties are plain storage with no change notification, so changing
        /// them does not refresh bound views.
        /// </summary>
        public int Uid
        {
            get
            {
                return m_uid;
            }
            set
            {
                m_uid = value;
            }
        }
    
        public bool ServerAvailable
        {
            get
            {
                return m_serverAvailable;
            }
            set
            {
                m_serverAvailable = value;
            }
        }
    
        /// <summary>
        /// Starts at DateTime.MinValue until something assigns it.
        /// </summary>
        public DateTime LastSuccessfulUpdate
        {
            get
            {
                return m_lastSuccessfulUpdate;
            }
            set
            {
                m_lastSuccessfulUpdate = value;
            }
        }
    
        public string BaseQuery
        {
            get
            {
                return m_baseQuery;
            }
            set
            {
                m_baseQuery = value;
            }
        }
    
        public int Port
        {
            get
            {
                return m_port;
            }
            set
            {
                m_port = value;
            }
        }

        public int AuthType
        {
            get
            {
                return m_authType;
            }
            set
            {
                m_authType = value;
            }
        }

        public int ConnectionType
        {
            get
            {
                return m_connectionType;
            }
            set
            {
                m_connectionType = value;
            }
        }

        public bool CrawlServer
        {
            get
            {
                return m_crawlServer;
            }
            set
            {
                m_crawlServer = value;
            }
        }

        /// <summary>
        /// Set by the LDAP search from the credentials the user gives; both stay null until then.
        /// </summary>
        public string Username
        {
            get
            {
                return m_username;
            }
            set
            {
                m_username = value;
            }
        }
        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }            
    
        public bool IsCheckedForSearch
        {
            get
            {
                return m_isCheckedForSearch;
            }
            set
            {
                m_isCheckedForSearch = value;
            }
        }

        public int ServerType
        {
            get
            {
                return m_serverType;
            }
            set
            {
                m_serverType = value;
            }
        }
    }
}
