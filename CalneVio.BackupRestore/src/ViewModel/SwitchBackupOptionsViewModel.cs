using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalneVio.BackupRestore.Model;
using CalneVio.BackupRestore.Resources;
using CalneVio.BackupRestore.View;
using CalneVio.Common.Log;
using CalneVio.Common.Models;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using CalneVio.Services.Device.BackupRestore;
using Torrora.Common.Utilities;
using CalneVio.Common.ViewModel.Commands;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// This class provides the view model properties for the switch device backup options view.
    /// </summary>
    public class SwitchBackupOptionsViewModel : ViewModelBase
    {
        #region Private Fields
        /// <summary>
        /// Set by the view; when true the size total counts only selected categories, otherwise
        /// every category.
        /// </summary>
        private bool _customize;
        private string _errorCaptionText;
        private DeviceCategoryLoader _oldDeviceInfo;
        private DeviceCategoryLoader _newDeviceInfo;
        private string _oldDeviceOsVersion;
        private string _newDeviceOsVersion;
        private bool _hasSelectableCategories;
        #endregion Private Fields

        #region Properties
        /// <summary>
        /// The view
        /// </summary>
        public object View { get; private set; }

        /// <summary>
        /// Gets or sets whether we are currently operating on playbook devices
        /// </summary>
        public bool DevicesArePlaybook { get; set; }

        /// <summary>
        /// Gets or sets whether we are currently working with a BBOS -> BBOS 10 migration
        /// </summary>
        public bool IsBbosMigration { get; set; }

        /// <summary>
        /// The category list to display (contains information about what is selected and what is not)
        /// </summary>
        public BackupCategoryListViewModel CategoryList { get; private set; }

        /// <summary>
        /// The list of errors to potentially display
        /// </summary>
        public BackupCategoryErrorViewModel Errors { get; private set; }

        /// <summary>
        /// If true displays the customize workspace view, which consists of
        /// a tree list of the categories that the user can select/deselect
        /// otherwise the default size is shown.
        /// </summary>
        public bool Customize
        {
            get
            {
                return _customize;
            }
            set
            {
                if (_customize == value) return;

                _customize = value;
                OnPropertyChanged("Customize");
            }
        }

        /// <summary>
        /// Any switching error resulting from invalid choices or required operations
        /// </summary>
        public string ErrorCaptionText
        {
            get
            {
                return _errorCaptionText;
            }
            set
            {
                if (_errorCaptionText == value) return;

                _errorCaptionText = value;
                OnPropertyChanged("ErrorCaptionText");
            }
        }

        /// <summary>
        /// The database list of the old device
        /// </summary>
        public IDeviceDatabaseList OldDeviceDatabaseList
        {
            get
            {
                return _oldDeviceInfo.DatabaseList;
            }
        }

        /// <summary>
        /// Whether the switch offers any categories that can be selected
        /// </summary>
        public bool HasSelectableCategories
        {
            get
            {
                return _hasSelectableCategories;
            }
        }
        #endregion Properties

        #region Constructor
        public SwitchBackupOptionsViewModel()
        {
            View = new SwitchBackupOptionsView();
        }
        #endregion

        #region Internal (View) Interface
        /// <summary>
        /// The merged list is built only once both devices are known, so the new device info must
        /// be set before this call or nothing is computed.
        /// </summary>
        internal void SetOldDeviceInfo(DeviceCategoryLoader preflightInfo, string osVersion)
        {
            _oldDeviceInfo = preflightInfo;
            _oldDeviceOsVersion = osVersion;
            if (_oldDeviceInfo != null && _newDeviceInfo != null)
            {
                // Each category list is built from its own device's installed app list.
                var switchInfo = Model.SwitchOperation.ComputeMergedCategoryList(_oldDeviceOsVersion, _newDeviceOsVersion, 
                                                                                        new DeviceCategoryList(_oldDeviceInfo.DatabaseList, _oldDeviceInfo.InstalledAppList),
                                                                                        new DeviceCategoryList(_newDeviceInfo.DatabaseList, _newDeviceInfo.InstalledAppList),
                                                                                        DevicesArePlaybook);
                CategoryList = switchInfo.CategoryList;
                // Each selection change recomputes the size and the error caption.
                CategoryList.SelectionChanged += (s,e)=> { this.Update(); };
                CategoryList.ShowNoItemWarning = false;
                // Maintain old behavior, all categories default to Checked
                foreach (BackupCategoryInfo info in CategoryList.Items)
                {
                    // Every category starts selected, so the first size total is the full
                    // transfer.
                    info.Selected = true;
                }
                OnPropertyChanged("CategoryList");

                // putting this on a delayed call to give time for the the initial category list to populate
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    // Created on a later dispatcher pass so CategoryList.HasNoItems reflects the
                    // populated list.
                    Errors = new BackupCategoryErrorViewModel { Errors = switchInfo.Errors, HasAnyTransferrableItems = !CategoryList.HasNoItems };
                    OnPropertyChanged("Errors");
                });

                // Must be set before Update, which reports no supported data when this is false.
                _hasSelectableCategories = switchInfo.HasSelectableCategories;

                Update();
            }
        }

        internal void SetNewDeviceInfo(DeviceCategoryLoader preflightInfo, string osVersion) 
        {
            _newDeviceInfo = preflightInfo;
            _newDeviceOsVersion = osVersion;
        }

        /// <summary>
        /// Peforms preflight checks between the old device and the new one, and determines if the
        /// switch operation needs to show a modal popup warning about some discrepancy.
        /// </summary>
        /// <returns>DeviceSelectionWarning if we need to post warnings to the user and drive interrupt flow.</returns>
        internal DeviceSelectionWarning DoPreflightCheck()
        {
            // Version incompatability will be handled through direct error-handling
            // in the workflow, because we don't want to force users behind a popup for
            // a vanilla operation - just safety-net the operation and prevent destructive
            // actions.

            if (IsBbosMigration) return null;

            // Without both devices there is nothing to compare, so no warning is raised.
            if (_newDeviceInfo == null) return null;
            if (_oldDeviceInfo == null) return null;

            // When both devices have a workspace, one personal category key present on both is
            // compared; differing KeyId values give a mismatch warning the user may continue past.
            if (_newDeviceInfo.DatabaseList.Values.Any(x => x.PerimeterType == CategoryPerimeterType.Workspace))
            {
                // Playbook doesn't have this
                if (_oldDeviceInfo.DatabaseList.Values.Any(x => x.PerimeterType == CategoryPerimeterType.Workspace))
                {
                    // Look for mismatching workspaces
                    var somePersonalPerimeterCategoryKey = _newDeviceInfo.DatabaseList
                                                                                        .Where(kv => kv.Value.PerimeterType == CategoryPerimeterType.Personal)
                                                                                        .Select(kv => kv.Key).FirstOrDefault();

                    if (somePersonalPerimeterCategoryKey != null)
                    {
                        // Looked up with Where rather than the indexer so a key missing on the old
                        // device yields null instead of throwing.
                        var oldVersion = _oldDeviceInfo.DatabaseList
                                                        .Where(cvm => cvm.Key == somePersonalPerimeterCategoryKey)
                                                        .Select(cvm => cvm.Value).FirstOrDefault();

                        var newInfo = _newDeviceInfo.DatabaseList[somePersonalPerimeterCategoryKey];

                        if (oldVersion != null && newInfo != null && oldVersion.KeyId != newInfo.KeyId)
                        {
                            // Different KeyIds for the same key? Workspace mismatch.
                            return new DeviceSelectionWarning
                            {
                                CanContinue = true,
                                Title = Language.DeviceSwitch_BBIDMismatch_Title,
                                Message = Language.DeviceSwitch_BBIDMismatch_Body
                            };
                        }
                    }
                }
            }
            else
            {
                // Target device has no workspace, but source one does.
                if (_oldDeviceInfo.DatabaseList.Values.Any(x => x.PerimeterType == CategoryPerimeterType.Workspace))
                {
                    // The source has a workspace the target lacks, so workspace data has no place
                    // to go.
                    return new DeviceSelectionWarning
                    {
                        CanContinue = true,
                        Title = Language.DeviceSwitch_NoWorkspace_Title,
                        Message = Language.DeviceSwitch_NoWorkspace_Body
                    };
                }
            }

            // Also reached when no personal category exists or the key is absent on the old
            // device.
            return null; // No popup warnings
        }
        #endregion

        #region Private
        /// <summary>
        /// Sums sizes of selected categories, or of all of them when transferAll is true; returns 0
        /// for a missing or empty list.
        /// </summary>
        private ulong GetTotalSizeValue(bool transferAll)
        {
            if (CategoryList == null || CategoryList.Items == null || CategoryList.Items.Count == 0) return 0;

            ulong total = 0;
            foreach (BackupCategoryInfo item in CategoryList.Items)
            {
                if (item == null)
                {
                    LogService.Logger.Error("Found a null item in the cateogry list");
                    continue;
                }
                // A null selection state counts as unselected unless transferAll is set.
                if ((item.Selected.HasValue && item.Selected.GetValueOrDefault()) || transferAll)
                {
                    // A category with an empty, non-null sub-item list adds nothing; one with no
                    // sub-item list counts in full.
                    if (item.SubItems == null || item.SubItems.Count > 0)
                    {
                        if (item.Category != null)
                        {
                            total += item.Category.Size;
                        }
                    }
                }
            }
            return total;
        }

        private string GetTotalSize(bool transferAll)
        {
            return String.Format(Language.SizeTotal, GetTotalSizeValue(transferAll).ToFileSizeEx());
        }

        /// <summary>
        /// Sets the caption in priority order: no supported data first, then too little space, else
        /// none.
        /// </summary>
        private void Update()
        {
            if (_oldDeviceInfo != null)
            {
                // Customize false means the whole transfer is sized, whatever is selected.
                var totalSize = GetTotalSizeValue(!Customize);
                // Clamped to 0 because the subtraction is unsigned and would wrap if the total
                // exceeded free space; e.g. 5000 free and 4500 needed leaves 500, which is under
                // 1000 and raises the space error.
                var deviceSpaceLeft = _newDeviceInfo.DeviceFreeSpace > totalSize ? _newDeviceInfo.DeviceFreeSpace - totalSize : 0;

                if (!_hasSelectableCategories)
                {
                    ErrorCaptionText = Language.SwitchOverallError_NoSupportedData;
                }
                else if (deviceSpaceLeft < 1000)
                {
                    // 1000 bytes is minimum allowable for tx.
                    ErrorCaptionText = Language.SwitchOverallError_NoDeviceSpace;
                }
                else
                {
                    ErrorCaptionText = null;
                }
            }
            else
            {
                // Before the old device is known no caption is shown.
                ErrorCaptionText = null;
            }
        }
        #endregion
    }
}
