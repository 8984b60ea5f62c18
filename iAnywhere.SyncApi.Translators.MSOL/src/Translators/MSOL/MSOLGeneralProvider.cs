/*
 * General-level provider for the Outlook translator, identified by the short name "MSOL" and type
 * 302. Both methods query SyncObject's general configuration for type 302 and turn a nonzero
 * status into an empty result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using iAnywhere.SyncApi.Configuration;

namespace iAnywhere.SyncApi.Translators.MSOL
{
    public class MSOLGeneralProvider : GeneralProvider
    {
        #region Constructors
        public MSOLGeneralProvider() : base() {}
        #endregion
        public const string TranslatorShortName = "MSOL";
        /// <summary>
        /// Other code compares translator types with this value to find which contract side is
        /// Outlook, or whether the global default is.
        /// </summary>
        public const int TranslatorType = 302;

        public String GetDefaultOutlookProfile()
        {

            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOLDatasourceProvider : Enter GetDefaultOutlookProfile");

            String outParams = string.Empty;
            if (SyncObject.Instance.GetGeneralConfigInfo("DefaultOutlookProfile", ref outParams, TranslatorType) != 0)
                return string.Empty;

            return outParams;
        }

        public List<String> GetOutlookProfiles()
        {
            SyncObject.Instance.SyncLog.LogMessage(iAnywhere.SyncApi.General.SyncLog.SyncLogLevel.SYNC_LOG_VERBOSE,
                                 "MSOLGeneralProvider : Enter GetOutlookProfiles");

            String outParams = string.Empty;
            // A failed query returns an empty list. A successful reply must be well-formed XML, or
            // LoadXml throws.
            if (SyncObject.Instance.GetGeneralConfigInfo("ProfileList", ref outParams, TranslatorType) != 0)
                return new List<String>();

            List<String> availableProfiles = new List<String>();

            XmlDocument XmlResult = new XmlDocument();
            XmlResult.XmlResolver = null;
            XmlResult.LoadXml(outParams);
           
            // Example: a reply with ProfileName elements A and B under
            // /ProfileList/AvailableProfiles gives ["A", "B"], in document order, with duplicates
            // kept.
            XmlNodeList xmlNodeList = XmlResult.SelectNodes("/ProfileList/AvailableProfiles/ProfileName");
            foreach (XmlNode xmlProfile in xmlNodeList)
            {
                availableProfiles.Add(xmlProfile.InnerText);
            }

            return availableProfiles;
        }
    }
}
