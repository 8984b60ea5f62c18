/*
 * Contract for loading and saving a most-recently-added item collection, with Initialize receiving
 * a file path.
 */
using System.Xml.Serialization;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media
{
    public interface IMostRecentlyAddedLoader
    {
        IMostRecentlyAddedItems Load();
        void Initialize(IFilePath filePath);
        bool Save(IMostRecentlyAddedItems collection);
    }
}
