/*
 * Loads a WPL playlist as XML and classifies it. A smil root with query fragments makes a smart
 * playlist, which counts as all-music only when every fragment's name is "Sort by".
 */
using System.IO;
using System.Xml;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Format.WPL
{
    public class WPLBuilder
    {
        public static readonly string NAME_PROPERTY = "name";
        public static readonly string QUERY_FRAGMENT = "//body/seq/smartPlaylist/querySet/sourceFilter/fragment";
        public static readonly string SORT_BY = "Sort by";
        public static readonly string TOP_ELEMENT = "smil";
        
        public WPLFile Build(IFilePath path)
        {
            WPLFile file = new WPLFile();
            bool isSmartPlaylist = false; 
            // Starts true so any fragment with another name can clear it.
            bool isAllMusic = true;

            using (Stream reader = path.OpenRead())
            {
                XmlDocument wplDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // references.
                wplDoc.XmlResolver = null;
                wplDoc.Load(reader);
                XmlElement docElement = wplDoc.DocumentElement;
                if (docElement != null && docElement.Name.Equals(TOP_ELEMENT, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // The path begins with //, so fragments are matched anywhere in the document.
                    XmlNodeList queryFragments = docElement.SelectNodes(QUERY_FRAGMENT);
                    if (queryFragments != null) {
                        if (queryFragments.Count > 0) {
                            isSmartPlaylist = true;
                        }
                        foreach (XmlNode queryFragment in queryFragments) {
                            string nameValue = queryFragment.Attributes.GetNamedItem(NAME_PROPERTY).InnerText;
                            if (!nameValue.Equals(SORT_BY, System.StringComparison.InvariantCultureIgnoreCase)) {
                                isAllMusic = false;
                                break;
                            }
                        }
                    }
                }
            }
            
            file.IsSmartPlaylist = isSmartPlaylist;
            // With no fragments, isAllMusic stays true but IsAllMusic is set false.
            file.IsAllMusic = isSmartPlaylist ? isAllMusic : false;
        
            return file;
        }
    }
}
