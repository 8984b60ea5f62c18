namespace Torrora.Media.Docs
{
    /// <summary>
    /// A document, on the desktop or the device (Torrora.Media.Source DesktopDocument, DeviceDocument).
    /// </summary>
    public interface IDocument : IVisualMediaItem
    {
    }

    /// <summary>
    /// A folder list of documents (Torrora.Media.Source DocsList).
    /// </summary>
    public interface IDocsList : IFsdsList
    {
    }
}
