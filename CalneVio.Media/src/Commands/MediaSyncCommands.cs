/*
 * Exposes two static commands: a shared CompositeCommand that other commands can be registered
 * under for a sync-all action, and a preview command that opens a file path through ProcessHelper.
 */
using System.Windows.Input;

using Microsoft.Practices.Composite.Presentation.Commands;

using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Utils;

namespace CalneVio.Media.Commands
{
    public class MediaSyncCommands
    {
        public static readonly CompositeCommand EnlistSyncAllCommand = new CompositeCommand();

        static MediaSyncCommands()
        {
            PreviewMediaItemsCommand = new CommandBase(arg => PreviewMediaItems(arg));
        }

        public static ICommand PreviewMediaItemsCommand { get; private set; }

        public static void PreviewMediaItems(object arg)
        {
            // An argument that is not an IFilePath, or a path that does not exist, does nothing.
            IFilePath filePath = arg as IFilePath;
            if (filePath != null && filePath.Exists)
            {
                ProcessHelper.StartProcess(filePath);
            }
        }
    }
}
