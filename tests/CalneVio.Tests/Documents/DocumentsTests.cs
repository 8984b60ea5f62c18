using System.IO;
using System.Linq;
using System.Threading;
using CalneVio.Common.Configuration;
using CalneVio.Common.Resources;
using CalneVio.Documents;
using CalneVio.Documents.Configuration;
using CalneVio.Documents.Controllers;
using CalneVio.Documents.Dialogs;
using CalneVio.Documents.Utility;
using CalneVio.Documents.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Runner;
using CalneVio.Tests.Services;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.CommandRunner;
using Torrora.Media.Transport;
using Xunit;

namespace CalneVio.Tests.Documents
{
    /// <summary>
    /// CalneVio.Documents's jobs below its WPF layer. Browsing, copying, pasting, renaming and deleting on the device drives, the
    /// memory bar and the intro screen go through DocumentsViewModel and its controller, which run on the WPF
    /// dispatcher (and the copies through Torrora.Media.Transport's kernel32 file commands): Windows only.
    /// </summary>
    public class DocumentsTests
    {
        private static readonly string Root = Path.GetTempPath();

        // No test copies from one stand-in device folder into another through the commands the item views reach
        // (Ctrl+C/Ctrl+V and the menu on CopyFileOrFolderCommand/PasteFileOrFolderCommand, a drop through DropHandler):
        // under Mono DocumentsViewModel cannot even be loaded (TypeLoadException: its field _itemConverter is a
        // GallaViaBreadcrumbItemConverter, an IValueConverter of PresentationFramework, which Mono lacks), and its
        // constructor merges a ResourceDictionary into Application.Current. Past it, the copy puts the selection on
        // System.Windows.Clipboard and the paste reads it back from there (Torrora.Common.Filesystem's ClipboardDataObject), and a drop
        // hands over a System.Windows.IDataObject: both PresentationCore.

        private static IFolderPath Folder(string name)
        {
            return new FolderPath(Path.Combine(Root, name));
        }

        [Fact]
        public void BreadcrumbHistory_GoesBackAndForward_AndANewFolderDropsTheForwardEntries()
        {
            var history = new BreadCrumbHistory();
            history.AddToBreadCrumbHistory(Folder("a"));
            history.AddToBreadCrumbHistory(Folder("b"));
            history.AddToBreadCrumbHistory(Folder("b"));
            history.AddToBreadCrumbHistory(Folder("c"));

            Assert.Equal(Folder("b"), history.GetPreviousBreadCrumbPath());
            Assert.Equal(Folder("a"), history.GetPreviousBreadCrumbPath());
            Assert.False(history.CanGoBack);
            Assert.Equal(Folder("b"), history.GetNextBreadCrumbPath());

            history.AddToBreadCrumbHistory(Folder("d"));
            Assert.False(history.CanGoForward);
            Assert.Equal(Folder("b"), history.GetPreviousBreadCrumbPath());
            Assert.Equal(Folder("d"), history.GetNextBreadCrumbPath());

            // Back to b, then opening d again (the newest entry) makes it current.
            Assert.Equal(Folder("b"), history.GetPreviousBreadCrumbPath());
            history.AddToBreadCrumbHistory(Folder("d"));
            Assert.False(history.CanGoForward);
            Assert.Equal(Folder("b"), history.GetPreviousBreadCrumbPath());
        }

        [Fact]
        public void DeviceFolder_IsListedAsThePageListsIt_AndTheBreadcrumbGoesBackAndForwardThroughIt()
        {
            TempFolderFileSystem.CreateFolder();
            using (var standIn = new CalneVio.Tests.DeviceImpl.StandInDevice())
            using (var pool = new RunnerPool("Files_Load_Folder_Content", 1,
                new MostRecentOnlyWorkFactory(new LoadFolderContentWorkFilter()), new NullThrottler()))
            {
                IFolderPath store = new FolderPath(Path.Combine(standIn.Root, "files", "store"));
                IFolderPath docs = new FolderPath(Path.Combine(standIn.Root, "files", "store", "docs"));
                var history = new BreadCrumbHistory();
                System.Func<IFolderPath, string[]> open = folder =>
                {
                    // As DocumentsController loads FolderContents for the selected folder (the UIPathItems it makes
                    // from these paths take the file and folder names; their WPF converter does not load on Mono).
                    history.AddToBreadCrumbHistory(folder);
                    var load = new LoadFolderContentTask(folder);
                    var names = new System.Collections.Generic.List<string>();
                    load.AddOperation(() => names.AddRange(load.SelectedPath.GetAllChildren()
                        .Select(p => p is IFilePath ? ((IFilePath)p).FileName : ((IFolderPath)p).FolderName)));
                    pool.Schedule(load);
                    Assert.True(load.IsEndedWait(5000));
                    return names.ToArray();
                };

                Assert.Equal(new[] { "docs" }, open(store));
                Assert.Equal(new[] { "readme.txt" }, open(docs));
                Assert.Equal(store, history.GetPreviousBreadCrumbPath());
                Assert.True(history.CanGoForward);
                Assert.Equal(docs, history.GetNextBreadCrumbPath());
                Assert.False(history.CanGoForward);
            }
        }

        [Fact]
        public void FolderLoads_ARepeatOfTheLoadingFolderIsDropped_AndANewerFolderCancelsTheOlderLoad()
        {
            // The runner pool as DocumentsController makes it for its folder loads.
            using (var pool = new RunnerPool("Files_Load_Folder_Content", 1,
                new MostRecentOnlyWorkFactory(new LoadFolderContentWorkFilter()), new NullThrottler()))
            {
                var started = new ManualResetEvent(false);
                var release = new ManualResetEvent(false);
                var runs = new System.Collections.Generic.List<string>();
                bool firstSawCancel = false;

                var first = new LoadFolderContentTask(Folder("a"));
                first.AddOperation(() => { runs.Add("a"); started.Set(); release.WaitOne(5000); firstSawCancel = first.IsCancelRequested; });
                var repeat = new LoadFolderContentTask(Folder("a"));
                repeat.AddOperation(() => runs.Add("a again"));
                var newer = new LoadFolderContentTask(Folder("b"));
                newer.AddOperation(() => runs.Add("b"));

                pool.Schedule(first);
                Assert.True(started.WaitOne(5000));
                pool.Schedule(repeat);
                pool.Schedule(newer);
                release.Set();

                Assert.True(newer.IsEndedWait(5000));
                // A refresh of a folder whose load has ended loads it again.
                var refresh = new LoadFolderContentTask(Folder("b"));
                refresh.AddOperation(() => runs.Add("b again"));
                pool.Schedule(refresh);

                Assert.True(refresh.IsEndedWait(5000));
                Assert.True(firstSawCancel);
                Assert.False(repeat.IsEnded);
                Assert.Equal(new[] { "a", "b", "b again" }, runs);
            }
        }

        [Fact]
        public void RestoreDefaults_ResetsTheDocumentsSettingsOfEachSection()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            try
            {
                var container = new UnityContainer();
                container.RegisterInstance(new ConfigurationService(new ConfigurationManager(), new FolderPath(folder)));
                DocumentsApplication.Resolver = container;
                foreach (string setting in new[] { DocumentsConfiguration.IsDocumentsFeatureEnabled, DocumentsConfiguration.DontShowDocumentSplash, DocumentsConfiguration.DontShowFileTransferCompleteDialog })
                {
                    SimpleConfiguration.CommitSetting(container, DocumentsConfiguration.DocumentsSection, ConfigurationLevel.User, setting, true);
                }
                var completeDialog = new FileTransferCompleteDialog(container, DocumentsConfiguration.DontShowFileTransferCompleteDialog,
                    DocumentsConfiguration.DocumentsSection, ConfigurationLevel.User);
                var restore = new RestoreDefaultsCommand();

                Assert.False(restore.CanExecute("general"));
                restore.Execute(ResetToDefaultSection.ResetGeneralOptions);
                Assert.False(SimpleConfiguration.GetSetting(container, DocumentsConfiguration.DocumentsSection, ConfigurationLevel.User, DocumentsConfiguration.IsDocumentsFeatureEnabled, true));
                Assert.False(SimpleConfiguration.GetSetting(container, DocumentsConfiguration.DocumentsSection, ConfigurationLevel.User, DocumentsConfiguration.DontShowDocumentSplash, true));
                Assert.True(completeDialog.DontShowFileTransferCompleteDialog());

                restore.Execute(ResetToDefaultSection.ResetConfirmationMessageOptions);
                Assert.False(completeDialog.DontShowFileTransferCompleteDialog());
            }
            finally
            {
                DocumentsApplication.Resolver = null;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FilesNotTransferred_AreGroupedUnderTheTextOfTheirReason()
        {
            var result = new SyncResult();
            result.UnTransferredFiles.Add(new UnTransferredFile("song", new FilePath(Path.Combine(Root, "song.wma")), MediaItemStatus.DRM));
            result.UnTransferredFiles.Add(new UnTransferredFile("deep", new FilePath(Path.Combine(Root, "deep.doc")), MediaItemStatus.MAXIMUM_FILESIZE_EXCEEDED));
            result.UnTransferredFiles.Add(new UnTransferredFile("film", new FilePath(Path.Combine(Root, "film.wmv")), MediaItemStatus.DRM));
            result.SyncErrorFiles.Add(new SyncErrorFile(new FilePath(Path.Combine(Root, "open.doc")), new DataTransportStatus(DataTransportStatus.StatusMessage.FileInUse)));
            result.SyncErrorFiles.Add(new SyncErrorFile(new FilePath(Path.Combine(Root, "odd.doc")), new DataTransportStatus(DataTransportStatus.StatusMessage.DriveOutOfSpace)));

            var report = new FilesNotTransferredViewModel(result);

            Assert.Equal(new[] { Language.___DRMLabel, Language.MaximumFileSizeExceeded, Language.___FileInUse, Language.___UnspecifiedError },
                report.FileNotTransferredReasons.Select(r => r.Reason).ToArray());
            Assert.Equal(new[] { "song", "film" }, report.FileNotTransferredReasons[0].Children.Cast<FileNotTransferredViewModel>().Select(f => f.Title).ToArray());
        }
    }
}
