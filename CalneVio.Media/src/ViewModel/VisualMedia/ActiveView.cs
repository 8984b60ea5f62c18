/*
 * Three view layouts; XmlType names this enum activeView in XML.
 */
using System.Xml.Serialization;

namespace CalneVio.Media.ViewModel.VisualMedia
{

    [XmlType("activeView")]
    public enum ActiveView
    {
        Thumbnail,
        Details,
        Album
    }
}
