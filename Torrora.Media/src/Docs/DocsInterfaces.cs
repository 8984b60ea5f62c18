namespace Torrora.Media.Docs
{
    /// <summary>
    /// A document, on the desktop or the device (060 DesktopDocument, DeviceDocument).
    /// </summary>
    public interface IDocument : IVisualMediaItem
    {
    }

    /// <summary>
    /// A folder list of documents (060 DocsList).
    /// </summary>
    public interface IDocsList : IFsdsList
    {
    }
}
