using System.Text;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// This class facilitates the aggregation of list items to be used as a single string within
    /// the <UL></UL> construct in Html
    /// </summary>
    public class HtmlListString
    {
        private StringBuilder htmlListString;

        public HtmlListString()
        {
            htmlListString = new StringBuilder();
        }

        /// <summary>
        /// The item is inserted as is with no HTML encoding.
        /// </summary>
        public void AppendListItem(string newListItem)
        {
            htmlListString.AppendFormat("<Li>{0}</Li>", newListItem);
        }

        public override string ToString()
        {
            return htmlListString.ToString();
        }
    }
}
