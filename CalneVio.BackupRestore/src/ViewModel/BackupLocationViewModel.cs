/*
 * Binds the backup folder path to BackupLocation in the shared backup/restore configuration, and
 * offers commands to pick a new folder or open the current one in Explorer. Picking a folder first
 * asks the user to confirm with a warning, then opens a folder browser. It writes the chosen path
 * into the configuration and calls the delegate supplied at construction. Edits stay in the
 * configuration object until Save persists them or Revert rolls them back. A handler on the
 * reset-to-defaults command re-announces the path so the binding picks up a reset value.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using CalneVio.BackupRestore.Model;
using CalneVio.Common.ViewModel;
using CalneVio.BackupRestore.View;
using System.Windows.Forms;
using CalneVio.Common.Helpers;
using System.Windows;
using CalneVio.BackupRestore.Resources;
using CalneVio.Common;
using CalneVio.Common.Resources;
using Language = CalneVio.BackupRestore.Resources.Language;
using System.IO;
using CalneVio.Common.Constants;
using System.Threading;
using System.Windows.Threading;
using Torrora.Common.Filesystem;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using CalneVio.BackupRestore.Model.Events;

namespace CalneVio.BackupRestore.ViewModel
{
    public class BackupLocationViewModel : ViewModelBase
    {
        #region internal private member
        private BackupRestoreConfiguration _backupRestoreConfig;
        #endregion

        #region Delegate
        /// <summary>
        /// Callback supplied by the owner, run after a new folder is chosen; it may be null.
        /// </summary>
        private UpdateBackupFileName _UpdateBackupFileName;
        #endregion

        public BackupOptionLocationView View { get; set; }                


        #region Commands
        public CommandBase ChangeBackupFilePathCommand { get; private set; }
        public CommandBase ViewBackupFolderCommand { get; private set; }
        #endregion

        public BackupLocationViewModel(UpdateBackupFileName updateBackupFileName)
        {
            _UpdateBackupFileName = updateBackupFileName;
            _backupRestoreConfig = BackupRestoreApplication.BackupRestoreConfig;


            ChangeBackupFilePathCommand = new CommandBase(p => { this.ChangeBackupFilePathExecute(); });
            // The folder-unavailable text is the message shown when the path cannot be opened.
            ViewBackupFolderCommand = new CommandBase(arg => ViewInExplorerHelper.ViewFolderPathInExplorer(new FolderPath(this.BackupFilePath), Language.BackupPath, Language.BackupFolderUnavailable));
            CalneVio.Common.Commands.InternalCommands.ResetToDefaultSettings.RegisterCommand(new CommandBase(arg =>
            {
                // The unboxing cast requires the argument to be a ResetToDefaultSection; only the
                // None section refreshes the path.
                if ((ResetToDefaultSection)arg == ResetToDefaultSection.None)
                {
                    OnPropertyChanged("BackupFilePath");
                }
            }));
        }

        #region Binding Properties

        /// <summary>
        /// Get/Set BackupLocation. Internal logic also save the config to file.
        /// </summary>
        public String BackupFilePath
        {
            get
            {
                return _backupRestoreConfig.BackupLocation;
            }
            set
            {
                _backupRestoreConfig.BackupLocation = value;
                OnPropertyChanged("BackupFilePath");
            }
        }
        #endregion

        #region public call back functions
        /// <summary>
        /// Save BackupLocation configuration
        /// </summary>
        public void Save()
        {
            // An empty or null location is never saved, so the previous saved value is kept.
            if (!string.IsNullOrEmpty(_backupRestoreConfig.BackupLocation))
            {
                _backupRestoreConfig.SaveBackupLocation();
            }
        }

        /// <summary>
        /// Revert BackupLocation configuration.
        /// </summary>
        public void Revert()
        {
            _backupRestoreConfig.RevertBackupLocation();
        }
        #endregion

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "all unexpected exception should be caught and recorded")]
        internal void ChangeBackupFilePathExecute()
        {
            // Without a view or its window, the confirmation is skipped and the folder browser
            // opens directly.
            System.Windows.Window parent = null;
            if(this.View != null)
            {
                parent = System.Windows.Window.GetWindow(this.View);

                if(parent != null)
                {
                    MessageViewModel message = new MessageViewModel();
                    message.SetTitle(Desktop.BackupRestore.Resources.Language.BackupRestoreMessageTitle);
                    message.SetButtonText(Desktop.BackupRestore.Resources.Language.BackupRestoreYes,
                                          Desktop.BackupRestore.Resources.Language.BackupRestoreNo);

                    if (!message.ShowView(parent, Desktop.BackupRestore.Resources.Language.BackupChangeFolderHeader,
                                                  Desktop.BackupRestore.Resources.Language.BackupChangeFolderDes,
                                                  MessageType.WARNING
                                         ))
                    {
                        // Answering No leaves the path unchanged.
                        return;
                    }
                }
            }

            // Invoking an empty delegate at Background priority waits until all higher-priority
            // dispatcher work has run, so the closed message box is fully processed before the
            // folder dialog opens.
            if (parent != null)
            {
                // work around when this window modal btwn prev dialog, the whole parent can not stop
                this.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
            }

            FolderBrowserDialog folderBrowseDialog = new FolderBrowserDialog();
            folderBrowseDialog.Description = Desktop.Common.Resources.Language.Browse;
            // The browser starts in the current folder if it exists, otherwise in the default
            // BackupRestore folder.
            if (Directory.Exists(BackupFilePath))
            {
                folderBrowseDialog.SelectedPath = BackupFilePath;
            }
            else
            {
                folderBrowseDialog.SelectedPath = ConstantFolders.BackupRestore.ToString();
            }

            if (folderBrowseDialog.ShowDialog() == DialogResult.OK)
            {                
                {
                    // The setter changes only the configuration; the caller still has to call Save
                    // to persist the new folder.
                    BackupFilePath = folderBrowseDialog.SelectedPath;

                    if(_UpdateBackupFileName!= null)
                    {
                        _UpdateBackupFileName();
                    }
                }
            }  
        }        
    }
}
