/*
 * Runs the customize-backup dialog, where the user picks device categories to back up. ShowDialog
 * resets the previous state, starts a DeviceCategoryLoader, and shows the dialog through
 * DialogMessageNotifier. On Save it writes IncludeBinaries and the selected categories back into
 * the BackupSettings it was given. When the loader raises CategoriesReady, OnCategoriesReady
 * builds the category tree, restores the saved selection, formats backup errors and computes the
 * app-binary size text. The Save button stays disabled until categories arrive, and the selection
 * handler disables it again whenever categories exist but none are selected.
 */
using System;
using System.Windows;
using Microsoft.Practices.Unity;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using SizeConverter = CalneVio.Common.ViewModel.Helpers.SizeConverter;
using CalneVio.Services.Device;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Class provides logic for the back up dialog.
    /// </summary>
    public sealed class BackupSettingsDialogViewModel : DesktopMessageBoxViewModel
    {
        #region Fields
        private BackupCategoryListViewModel _deviceCategories;
        private string _errorMessageText;
        private bool _includeBinaries;
        private string _includeAppBinaryText;
        private bool _hasAnyCategories;
        private readonly IDevice _device;
        /// <summary>
        /// Kept so its IsEnabled state can be changed after the button is added.
        /// </summary>
        private readonly DialogButton _saveButton;
        #endregion

        #region Public Properties
        public BackupCategoryListViewModel DeviceCategories
        {
            get
            {
                return _deviceCategories;
            }

            private set
            {
                _deviceCategories = value;
                OnPropertyChanged("DeviceCategories");
            }
        }

        public BackupCategoryErrorViewModel Errors
        {
            get;
            private set;
        }

        public string ErrorMessageText
        {
            get
            {
                return _errorMessageText;
            }

            set
            {
                if (_errorMessageText == value) return;

                _errorMessageText = value;
                OnPropertyChanged("ErrorMessageText");
            }
        }

        public DeviceCategoryLoader CategoryCache
        {
            get;
            private set;
        }

        public DeviceCategoryList CategoryList
        {
            get;
            private set;
        }

        public BackupSettings Settings { get; private set; }

        public bool IncludeBinaries
        {
            get
            {
                return _includeBinaries;
            }

            set
            {
                if (_includeBinaries == value) return;

                _includeBinaries = value;
                OnPropertyChanged("IncludeBinaries");
            }
        }

        public string IncludeAppBinaryText
        {
            get
            {
                return _includeAppBinaryText;
            }

            set
            {
                if (_includeAppBinaryText == value) return;

                _includeAppBinaryText = value;
                OnPropertyChanged("IncludeAppBinaryText");
            }
        }

        public bool HasAnyCategories
        {
            get
            {
                return _hasAnyCategories;
            }

            set
            {
                if (_hasAnyCategories == value) return;

                _hasAnyCategories = value;
                OnPropertyChanged("HasAnyCategories");
            }
        }
        #endregion

        #region Constructors

        public BackupSettingsDialogViewModel(IDevice device, BackupSettings settings)
        {
            Errors = new BackupCategoryErrorViewModel();

            // Seeded from the settings. It is written back only when the user saves.
            IncludeBinaries = settings.IncludeBinary;

            _device = device;
            Settings = settings;
            // Replaced on every ShowDialog, so Close cancels whichever loader was created most
            // recently.
            CategoryCache = new DeviceCategoryLoader();

            Width = 500;
            Height = 600;

            Buttons.Clear();
            Buttons.Add(
                _saveButton = new DialogButton(
                    Language.Save,
                    true));
            Buttons.Add(new DialogButton(Language.BackupRestoreCancel, false));
            // Disabled until OnCategoriesReady finds at least one category.
            _saveButton.IsEnabled = false;
            
            Title = MessageText = Language.CustomizeBackup;
            // The dialog shows this object as its custom content, and the view binds to it.
            CustomContent = this;
            Image = MessageDialogBox.MessageBoxImageToDesktopImage(MessageBoxImage.Asterisk);
            ViewSource = new BackupConstomConfiguration { DataContext = this };
        }

        #endregion

        #region Public Methods		

        public bool ShowDialog()
        {
            // Disposes the list left from an earlier showing before a new load starts.
            if (DeviceCategories != null)
            {
                DeviceCategories.Dispose();
                DeviceCategories = null;
            }

            _saveButton.IsEnabled = false;
            CategoryCache = new DeviceCategoryLoader();
            // Subscribed before LoadDeviceData, so the handler is already attached if the loader
            // raises the event during that call.
            CategoryCache.CategoriesReady += OnCategoriesReady;
            CategoryCache.LoadDeviceData(_device);
            // Null means the dialog closed without a button and gives false. True means Save, the
            // button created with true. DeviceCategories must be set on Save, and
            // OnCategoriesReady sets it before it enables Save.
            var clicked = DesktopApplication.Resolver.Resolve<DialogMessageNotifier>().RaiseDesktopDialog(this);
            if (clicked == null)
            {
                return false;
            }

            if ((bool)clicked)
            {
                Settings.IncludeBinary = IncludeBinaries;
                Settings.SetSelectedCategories(DeviceCategories.GetSelectedStatus());
            }

            return (bool)clicked;
        }

        private void OnCategoriesReady(object sender, EventArgs e)
        {
            var deviceCategories = new BackupCategoryListViewModel(CategoryCache.DatabaseList);
            CategoryList = new DeviceCategoryList(CategoryCache.DatabaseList, CategoryCache.InstalledAppList);
            OnPropertyChanged("CategoryList");
            // The saved selection is restored before the handler below is attached, so restoring
            // does not set an error message.
            deviceCategories.SetSelectedStatus(Settings.GetSelectedCategoriesSet());
            deviceCategories.SelectionChanged +=
                (s, e2) =>
                    {
                        // The message appears only when categories exist and none are selected.
                        // With no categories at all, it is cleared.
                        if (!deviceCategories.HasSelected && HasAnyCategories)
                        {
                            ErrorMessageText = Language.ErrorNothingSelected;
                        }
                        else
                        {
                            ErrorMessageText = null;
                        }

                        _saveButton.IsEnabled = ErrorMessageText == null;
                    };
            
            var errorSet = new CategoryErrorList(CategoryCache.DatabaseList);
            errorSet.FormatErrors(ErrorFormatContext.Backup);
            Errors.Errors = errorSet;
            Errors.HasAnyTransferrableItems = !deviceCategories.HasNoItems;

            // A null cache leaves IncludeAppBinaryText at its previous value.
            if (CategoryList.ApplicationBinaryCache != null)
            {
                ulong cacheSize = 0;

                foreach (var app in CategoryList.ApplicationBinaryCache)
                {
                    cacheSize += app.Value.Size;
                }

                if (cacheSize > 0)
                {
                    IncludeAppBinaryText = string.Format(Language.IncludeAppBinary, SizeConverter.ToFileSizeEx(cacheSize));
                }
                else
                {
                    IncludeAppBinaryText = null;
                }
            }

            // Set after the handler is attached. Until then, the handler sees the previous value
            // of HasAnyCategories.
            HasAnyCategories = !deviceCategories.HasNoItems;
            DeviceCategories = deviceCategories;

            // The first Save state depends only on whether any item exists, not on the restored
            // selection. The selection handler adjusts it on the next change.
            _saveButton.IsEnabled = !deviceCategories.HasNoItems;
        }

        public void Close()
        {
            // Stops the current category load, then closes the dialog.
            CategoryCache.Cancel();
            CloseNow(this, null);
        }
        #endregion
    }
}
