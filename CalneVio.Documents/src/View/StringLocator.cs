using System.Collections.Generic;
using CalneVio.Common.Resources;

namespace CalneVio.Documents.View
{
    /// <summary>
    /// The texts the views read as List.Strings[key]: each key is looked up in the Language strings.
    /// </summary>
    public class StringLocator
    {
        /// <summary>Keys whose text the Language strings hold under another name.</summary>
        private static readonly Dictionary<string, string> OtherNames = new Dictionary<string, string>
        {
            { "ImportPhotos", "___ImportPictures" },
            { "CheckMissed", "ViewUnsynchronizedFileItems" },
            { "RENAME_FILE_QUESTION", "ReplaceExistingFile" },
        };

        public StringLocator List
        {
            get { return this; }
        }

        public StringLocator Strings
        {
            get { return this; }
        }

        public string this[string key]
        {
            get
            {
                string name;
                return Language.ResourceManager.GetString(OtherNames.TryGetValue(key, out name) ? name : key, Language.Culture);
            }
        }
    }
}
