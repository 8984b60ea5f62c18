/*
 * Exposes the sync engine's product path values by casting the held engine to IRXCPCSync3, reading
 * its ProductPaths object, casting that to IRProductPaths and forwarding each property read or
 * method call unchanged. Only the engine reference is kept; nothing is cached.
 */
using NorriRix;

namespace iAnywhere.SyncApi
{
    public class ProductPaths
    {
        /// <summary>
        /// Set once by the constructor; if null, every member throws NullReferenceException.
        /// </summary>
        private XCPCSync3 syncEngine;

        public ProductPaths(XCPCSync3 syncEngine)
        {
            this.syncEngine = syncEngine;
        }

        public string ApplicationPath
        {
            get
            {
                // ProductPaths is fetched afresh on each read, and the explicit cast throws
                // InvalidCastException if the object lacks the interface.
                return ((IRProductPaths)((IRXCPCSync3)syncEngine).ProductPaths).ApplicationPath;
            }
        }

        public string EnginePath
        {
            get
            {
                return ((IRProductPaths)((IRXCPCSync3)syncEngine).ProductPaths).EnginePath;
            }
        }

        public string TranslatorsPath
        {
            get
            {
                return ((IRProductPaths)((IRXCPCSync3)syncEngine).ProductPaths).TranslatorsPath;
            }
        }

        public string GetTranslatorPath(string translatorName)
        {
            // The name is passed unchanged; any lookup happens inside the engine.
            return ((IRProductPaths)((IRXCPCSync3)syncEngine).ProductPaths).GetTranslatorPath(translatorName);
        }

        public string GetTranslatorDataPath(string translatorName)
        {
            return ((IRProductPaths)((IRXCPCSync3)syncEngine).ProductPaths).GetTranslatorDataPath(translatorName);
        }
    }
}
