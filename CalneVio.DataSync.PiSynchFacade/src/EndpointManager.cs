/*
 * Maps each Endpoint value to a validated SyncApi translator, and each PiCategory to the endpoints
 * whose translator supports it, then answers lookups and builds per-endpoint settings objects from
 * those maps. The three static caches are filled together and lazily. The first lookup that finds
 * its cache null calls InitializeEndpointManager, which runs synchronously on the engine's task
 * queue. After that, the engine, sync object and profile path passed to later lookups go unused.
 * GetTransType does not start that initialisation, so some other lookup must have run first.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using CalneVio.DataSync.PiSynchFacade.Resources;
using CalneVio.Services.Configuration;
using CalneVio.Services.Logging;
using iAnywhere.SyncApi;
using System.Linq;
using eLogLevel = iAnywhere.SyncApi.General.SyncLog.SyncLogLevel;

namespace CalneVio.DataSync.PiSynchFacade
{
    public static class EndpointManager
    {
        /// <summary>
        /// Initialisation gives every defined PiCategory a key here, each with a list that may be
        /// empty.
        /// </summary>
        private static Dictionary<PiCategory, IList<Endpoint>> _validEndpoints;
        /// <summary>
        /// Holds only the endpoints for which a validated translator with a matching translator
        /// type was found, so indexing it with any other endpoint throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<Endpoint, iAnywhere.SyncApi.Translator> _endpointTranslators;
        /// <summary>
        /// Taken from the first entry of the default-translator list, and set before the other two
        /// caches are built.
        /// </summary>
        private static iAnywhere.SyncApi.Translator _defaultTranslator;

        internal static string GetTranslatorDisplayName(Endpoint endpoint, SynchEngine engine, SyncObject syncObject_, FolderPath profileConfigPath)
        {
            Translator t = GetTranslator(endpoint, engine, syncObject_, profileConfigPath);
            return t.GetDisplayName();
        }

        internal static Translator GetTranslator(Endpoint endpoint, SynchEngine engine, SyncObject syncObject_, FolderPath profileConfigPath)
        {
            if (_endpointTranslators == null)
            {
                InitializeEndpointManager(engine, syncObject_, profileConfigPath);
            }
            // Throws KeyNotFoundException when no validated translator matched this endpoint
            // during initialisation.
            return _endpointTranslators[endpoint];
        }

        internal static string GetDefaultTranslatorDisplayName(SynchEngine engine, SyncObject syncObject_, FolderPath profileConfigPath)
        {
            if (_defaultTranslator == null)
            {
                InitializeEndpointManager(engine, syncObject_, profileConfigPath);
            }

            return _defaultTranslator.GetDisplayName();
        }

        public static IList<Endpoint> GetValidEndpoints(PiCategory component, SynchEngine engine, SyncObject syncObject_, FolderPath profileConfigPath)
        {
            if (_validEndpoints == null)
            {
                InitializeEndpointManager(engine, syncObject_, profileConfigPath);
            }

            IList<Endpoint> endpoints;
            bool retValue = _validEndpoints.TryGetValue(component, out endpoints);
            if (!retValue)
            {
                // Initialisation adds a key for every defined PiCategory, so this line is reached
                // only for a category value that has no named member.
                throw new NotImplementedException("This PIM component has not been configured yet");
            }

            return endpoints;
        }

        public static bool IsEndpointValidForPimComponent(PiCategory component, Endpoint endpoint, SynchEngine engine, SyncObject syncObject_, FolderPath profileConfigPath)
        {
            IList<Endpoint> endpoints = GetValidEndpoints(component, engine, syncObject_, profileConfigPath);
            return endpoints.Contains(endpoint);
        }

        private static void InitializeEndpointManager(SynchEngine engine, SyncObject syncObject_, FolderPath profileConfigPath)
        {
            #region Switching the control to COM thread

            // The lambda goes through the engine's synchronous queue, so the caches are filled
            // before this method returns and every SyncApi call inside runs on the engine's
            // thread.
            engine.EnqueueTaskSynchronous(() =>
                {
                    #region COM Thread related stuff
                    
                    TranslatorList transpList = syncObject_.GetTranslatorList();

                    List<Translator> defaultsTransps = (List<Translator>)transpList.GetTranslatorList(eTransListContains.eDefaultTranslators);
                    _defaultTranslator = defaultsTransps[0];
                    
                    List<Translator> validTransps = (List<Translator>)transpList.GetValidatedTranslatorList(eTransListContains.eDevices);
                    foreach (var trans in validTransps)
                    {
                        SyncObject.Instance.SyncLog.LogMessage(eLogLevel.SYNC_LOG_INFO,
                            string.Format("TORRORA::: Translator Id = {0}, {1}", trans.GetID(), trans.GetName()));
                    }

                    _endpointTranslators = new Dictionary<Endpoint, Translator>();
                    if (validTransps != null && validTransps.Count > 0)
                    {
                        ConfigurationManager cm;
                        ConfigurationService service;
                        ConfigurationManagerFactory.GetLoadedConfigurationService(profileConfigPath, out service, out cm);

                        // Distinct drops the duplicate entries that enum aliases produce in
                        // GetValues. Each name is then parsed back to its number, which must equal
                        // a translator's GetTranType. For example, if an Endpoint member has value
                        // 7, the first validated translator of type 7 becomes its translator, and
                        // later translators of that type are ignored.
                        foreach (string endpoint in Enum.GetValues(typeof(Endpoint)).Cast<Endpoint>().Distinct().Select(e => e.ToString()))
                        {
                            int translatorId = (int) Enum.Parse(typeof (Endpoint), endpoint);
                            if (validTransps.Any(x => x.GetTranType() == translatorId))
                            {
                                _endpointTranslators.Add((Endpoint) Enum.Parse(typeof (Endpoint), endpoint),
                                    validTransps.First(x => x.GetTranType() == translatorId));
                            }
                        }
                    }

                    _validEndpoints = new Dictionary<PiCategory, IList<Endpoint>>();
                    foreach (PiCategory category in Enum.GetValues(typeof(PiCategory)).Cast<PiCategory>().Distinct())
                    {
                        IList<Endpoint> endpoints = new List<Endpoint>();
                        _validEndpoints.Add(category, endpoints);
                        foreach (var endpoint in _endpointTranslators)
                        {
                            // The category is cast to SyncAppType by number, so each PiCategory
                            // value must equal the matching SyncAppType value.
                            if (endpoint.Value.IsAppSupported((SyncAppType)category))
                            {
                                _validEndpoints[category].Add(endpoint.Key);
                            }
                        }
                    }

                    #endregion
                });
            #endregion
        }

        internal static TranslatorSettingsData GetTranslatorSettingsData(IBasicSynchConfiguration configBase, SynchEngine engine, SynchProfile profile, SyncObject syncObject_)
        {
            // TargetEndpoint is nullable, and Value throws InvalidOperationException when it holds
            // no endpoint; an endpoint with no case here throws NotImplementedException.
            switch (configBase.TargetEndpoint.Value)
            {
                case Endpoint.Google:
                    return new GoogleSettingsData(engine, syncObject_, configBase, profile);
                case Endpoint.GroupWise:
                    return new GroupWiseSettings(engine, syncObject_, configBase, profile);
                case Endpoint.LotusNotes:
                    return new LotusNotesSettings(engine, syncObject_, configBase, profile);
                case Endpoint.Outlook:
                    return new OutlookSettings(engine, syncObject_, configBase, profile);
                case Endpoint.OutlookExpress:
                    return new OutlookExpressSettingsData(engine, syncObject_, configBase, profile);
                case Endpoint.Vista:
                    return new WinNativeAppSettings(engine, syncObject_, configBase, profile);
                case Endpoint.Yahoo:
                    return new YahooSettingsData(engine, syncObject_, configBase, profile);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Unlike GetTranslatorSettingsData, this ignores the configured endpoint.
        /// </summary>
        internal static GallaViaSettingsData GetGallaViaSettingsData(IBasicSynchConfiguration configBase, SynchEngine engine, SynchProfile profile, SyncObject syncObject_)
        {
            return new GallaViaSettingsData(engine, syncObject_, configBase, profile);
        }

        internal static Endpoint? GetEndpointFromId(string endpointId)
        {
            if (endpointId == null)
            {
                return null;
            }
            Endpoint? endpoint = null;
            try
            {
                // Matching ignores case, so "outlook" and "Outlook" give the same member. A name
                // with no match raises ArgumentException, which is caught, so the result stays
                // null.
                endpoint = (Endpoint?)Enum.Parse(typeof(Endpoint), endpointId, true);
            }
            catch (ArgumentException)
            { }
            return endpoint;
        }

        internal static Endpoint? GetEndpointFromTransType(int transType)
        {
            Endpoint? endpoint = null;
            // IsDefined rejects numbers that have no named member, so an unknown translator type
            // returns null rather than an unnamed Endpoint value.
            if (Enum.IsDefined(typeof(Endpoint), transType))
            {
                endpoint = (Endpoint)Enum.ToObject(typeof(Endpoint), transType);
            }
            return endpoint;
        }

        /// <summary>
        /// Searches by translator ID, not by type, and only among mapped translators; it returns -1
        /// when none has that ID. It reads _endpointTranslators directly, so a lookup method must
        /// have initialised it first.
        /// </summary>
        internal static int GetTransType(int transId)
        {
            foreach (var endpoint in _endpointTranslators)
            {
                if (endpoint.Value.GetID() == transId)
                {
                    return endpoint.Value.GetTranType();
                }
            }
            return -1;
        }
    }
}
