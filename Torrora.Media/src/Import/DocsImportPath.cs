using Microsoft.Practices.Unity;

using Torrora.Common.Filesystem;
using CalneVio.Common.Configuration;

namespace Torrora.Media.Import
{
    /// <summary>
    /// Abstracts the notion of an import path on an Docs device.
    /// </summary>
    public class DocsImportPath : ImportPath
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocsImportPath" /> class.
        /// </summary>
        internal DocsImportPath(uint pin, string friendlyName, IUnityContainer container) :
            base(pin, friendlyName, container)
        {
            // Initialize runs here rather than in the base constructor because it calls abstract
            // members that rely on the subclass.
            Initialize();
        }

        protected override void SetImportPath(IFolderPath folderPath)
        {
            // Every Docs setting reads and writes the same key under the device's pin, so the
            // names here must stay identical.
            SetImportPath(folderPath, "DocsImportFolder");
        }

        protected override IFolderPath GetImportPath()
        {
            return GetImportPath("DocsImportFolder");
        }

        protected override MediaSource GetMediaSource()
        {
            return MediaSource.DocsDevice;
        }

        protected override IFolderPath GetDefaultImportPathRoot()
        {
            // My Documents is the first choice; the temp folder is used only if a folder cannot be
            // created here.
            return SpecialFolders.MyDocuments;
        }
    }
}
