using CalneVio.Common.Resources;
using CalneVio.Media.Controllers.FileSystem;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.Common;
using Xunit;

namespace CalneVio.Tests.MediaUi
{
    /// <summary>
    /// CalneVio.Media's media pages below their WPF layer. The picture and video pages (PictureViewModel, VideoViewModel), whose
    /// two tabs show their computer and device view models through ApplicationResources.xaml's templates, cannot be
    /// made under Mono: the computer tab's ComputerFsdsViewModel has a System.Windows.Visibility field
    /// (PresentationCore, which Mono lacks), so its type does not load, and the device tab's base FsdsMainViewModelBase
    /// calls WPF's CommandManager when made. The tabs' join runs on Windows only.
    /// </summary>
    public class AddFolderMessageTests
    {
        // The library's refusal of a folder (a failure result holding the library folder) is told to the
        // user with the folder's path, as ComputerFsdsController does on AddListFinished.
        [Fact]
        public void RefusedFolderMessageNamesTheFolder()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "OldMusic");
            var result = new FsdsAddFolderResult(AddFolderFailureReason.AlreadyExists, new LibraryFolder(new FolderPath(path), true));

            string message = FsdsListAddHelper.GetErrorMessageFromAddResult(null, result.FailureReason, result.FolderPath);

            Assert.Equal(string.Format(Language.___FolderErrorAlreadyExists, path), message);
        }
    }
}
