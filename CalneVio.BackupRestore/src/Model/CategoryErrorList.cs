/*
 * Groups category problems by error kind, so one message can list every affected category under a
 * shared heading. AddError finds or creates the group for a CategoryError and adds the category
 * name, and the list constructor fills groups from a device database list. FormatErrors must run
 * before FormatFullMessage. It fills each group's Error text for a Switch, Backup or Restore
 * context through the two static lookups, and FormatFullMessage then joins those texts with their
 * category names.
 */
using System.Collections.Generic;
using System.Linq;
using CalneVio.Services.Device.BackupRestore;
using System;
using CalneVio.BackupRestore.Resources;

namespace CalneVio.BackupRestore.Model
{
    public class CategoryErrorList
    {
        #region Public Properties

        public List<BackupCategoryError> Errors { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public CategoryErrorList()
        {
            this.Errors = new List<BackupCategoryError>();
        }

        /// <summary>
        /// Adds an entry for every category that is neither System type nor Ready, grouped by its
        /// state and listed by display name. With logErrors set, each such category is also logged
        /// under its internal name and state.
        /// </summary>
        public CategoryErrorList(Services.Device.BackupRestore.IDeviceDatabaseList databaseList, bool logErrors=false):this()
        {
            foreach(KeyValuePair<string, Services.Device.BackupRestore.IDeviceDatabaseInformation> category in databaseList)
            {
                if(category.Value.Type != CategoryType.System && category.Value.State != CategoryState.Ready)
                {
                    if(logErrors)
                    {
                        LogService.Logger.InfoFormat("The category ({0}) state is not ready ({1}).", category.Value.Name, category.Value.State);
                    }
                    this.AddError(category.Value.State, category.Value.DisplayName);
                }
            }
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Groups are matched with CategoryError.Equals, so a category joins an existing group only
        /// when that comparison holds. Otherwise a new group is created at the end, which keeps
        /// groups in first-seen order.
        /// </summary>
        public void AddError(CategoryError errorType, string categoryName)
        {
            var error = this.Errors.FirstOrDefault(x => x.ErrorType.Equals(errorType));

            if (error == null)
            {
                error = new BackupCategoryError () { ErrorType = errorType };
                this.Errors.Add(error);
            }
            error.Categories.Add (categoryName);
        }

        public void AddError(CalneVio.Services.Device.BackupRestore.CategoryState categoryState, string categoryName)
        {
            this.AddError (new CategoryError (categoryState), categoryName);
        }

        public void AddError(CalneVio.BackupRestore.Model.ExtendedCategoryError extendedError, string categoryName)
        {
            this.AddError (new CategoryError (extendedError), categoryName);
        }

        /// <summary>
        /// Returns the heading text for an extended error, or null for none. In the Switch context
        /// the listed cases get switch-specific texts and BinariesNotInBackup gets null. Any other
        /// value, in any context, falls through to the generic mapping, which only knows
        /// WorkspaceMismatch and BinariesNotInBackup.
        /// </summary>
        public static string GetErrorStringForExtendedError(CalneVio.BackupRestore.Model.ExtendedCategoryError err, CalneVio.BackupRestore.Model.ErrorFormatContext operation)
        {
            if (operation == Model.ErrorFormatContext.Switch)
            {
                switch (err)
                {
                    case CalneVio.BackupRestore.Model.ExtendedCategoryError.BinariesNotInBackup:
                        return null;

                    case CalneVio.BackupRestore.Model.ExtendedCategoryError.NoBbidOnSource:
                        return Language.SwitchCategoryError_BBIDMissingOldDevice;

                    case CalneVio.BackupRestore.Model.ExtendedCategoryError.NoBbidOnDestination:
                        return Language.SwitchCategoryError_BBIDMissingNewDevice;

                    case CalneVio.BackupRestore.Model.ExtendedCategoryError.NoWorkspaceDestination:
                        return Language.SwitchCategoryError_WorkspaceMissingNewDevice;

                    case CalneVio.BackupRestore.Model.ExtendedCategoryError.WorkspaceMismatch:
                        return Language.SwitchCategoryError_WorkspaceMimatch;
                }
            }

            if (err == CalneVio.BackupRestore.Model.ExtendedCategoryError.WorkspaceMismatch)
            {
                return Language.WorkspaceMissMatchedError;
            }
            else if (err == CalneVio.BackupRestore.Model.ExtendedCategoryError.BinariesNotInBackup)
            {
                return Language.RestoreErrorNoBinariesAvailable;
            }

            return null;
        }

        /// <summary>
        /// Maps a category state to heading text. The Switch context gives null for
        /// IncompatibleSystemCategory and the general error for any unlisted state. Other contexts
        /// fill the missing-BBID text with a verb: Backup gives the backup verb and every other
        /// context gives the restore word.
        /// </summary>
        public static string GetErrorStringForCategoryState(CalneVio.Services.Device.BackupRestore.CategoryState cs, CalneVio.BackupRestore.Model.ErrorFormatContext operation)
        {
            if (operation == Model.ErrorFormatContext.Switch)
            {
                switch (cs)
                {
                    case CategoryState.IncompatibleSystemCategory:
                        return null;

                    case CategoryState.IncompatibleWorkspaceDeviceKeyMissing:
                        return Language.WorkspaceKeyMissedError;

                    case CategoryState.PolicyDisallowsRestore:
                        return Language.CategoryPolicyDisallowed;

                    case CategoryState.IncompatibleWorkspaceDeviceLocked:
                        return Language.WorkspaceLockedError;

                    case ((CategoryState)1000):
                        return Language.SwitchCategoryError_BBIDMismatch;

                    case ((CategoryState)1001):
                        return Language.SwitchCategoryError_WorkspaceMimatch;

                    case ((CategoryState)1003):
                        return Language.VersionNotCompatible;

                    default:
                        return Language.BackupCategoryGeneralError;
                }
            }
            else
            {
                switch (cs)
                {
                    case CategoryState.IncompatibleSystemCategory:
                        return String.Format (Language.BBIDMissedError, 
                            (operation == Model.ErrorFormatContext.Backup 
                                ? Language.OperationBackupVerb 
                                : Language.OperationRestore));

                    case CategoryState.IncompatibleWorkspaceDeviceKeyMissing:
                        return Language.WorkspaceKeyMissedError;

                    case CategoryState.PolicyDisallowsRestore:
                        return Language.CategoryPolicyDisallowed;

                    case CategoryState.IncompatibleWorkspaceDeviceLocked:
                        return Language.WorkspaceLockedError;

                    case ((CategoryState)1000):
                        return Language.BBIDMissMatchedError;

                    case ((CategoryState)1001):
                        return Language.WorkspaceMissMatchedError;

                    case ((CategoryState)1003):
                        return Language.VersionNotCompatible;

                    // State 1004 gets its own text only in the Restore context. Backup falls to
                    // the general error here, and Switch reaches the general error through its
                    // default case.
                    case ((CategoryState)1004):
                        if (operation == Model.ErrorFormatContext.Restore)
                        {
                            return Language.CategoryKeyIdMissed;
                        }
                        return Language.BackupCategoryGeneralError;

                    default:
                        return Language.BackupCategoryGeneralError;
                }
            }
        }

        /// <summary>
        /// Each group takes its text from the extended error when one is set, and otherwise from
        /// the category state. A null result leaves the group with no heading text, and
        /// FormatFullMessage then appends nothing for it.
        /// </summary>
        public void FormatErrors(CalneVio.BackupRestore.Model.ErrorFormatContext operation)
        {
            foreach (var error in this.Errors)
            {
                if (error.ErrorType.ExtendedError.HasValue)
                {
                    error.Error = CategoryErrorList.GetErrorStringForExtendedError (
                        error.ErrorType.ExtendedError.Value, 
                        operation);
                }
                else
                {
                    error.Error = CategoryErrorList.GetErrorStringForCategoryState (
                        error.ErrorType.CategoryState,
                        operation);
                }
            }
        }

        /// <summary>
        /// Returns null when there are no groups. Groups are separated by a blank line, and each
        /// category is indented four spaces under its heading. For groups A with x and y and B with
        /// z, the result is "A\n\n    x\n    y\n\nB\n\n    z".
        /// </summary>
        public string FormatFullMessage()
        {
            if (this.Errors == null || this.Errors.Count == 0)
            {
                return null;
            }

            System.Text.StringBuilder message = new System.Text.StringBuilder();
            bool firstError = true;

            foreach (var error in this.Errors)
            {
                // The separator goes before every group except the first, so the message neither
                // starts nor ends with blank lines.
                if (firstError) firstError = false;
                else message.Append ("\n\n");

                message.Append(error.Error);
                message.Append ("\n");

                foreach (var category in error.Categories)
                {
                    message.Append("\n    ");
                    message.Append(category);
                }
            }

            return message.ToString();
        }

        #endregion Public Methods
    }
}
