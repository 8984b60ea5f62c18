using CalneVio.Common.Resources;

namespace CalneVio.Documents.View
{
    /// <summary>
    /// The texts the views read as List.Strings[key]: each key is looked up in the Language strings.
    /// </summary>
    public class StringLocator
    {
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
            get { return Language.ResourceManager.GetString(key, Language.Culture); }
        }
    }
}
