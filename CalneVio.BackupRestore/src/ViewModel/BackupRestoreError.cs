/*
 * Turns backup or restore results into rows for the view. Each BackupRestoreError holds a name and
 * an error-count string. BackupRestoreErrors fills a hash set of these rows from an
 * IBackupRestoreResults. Database results add rows for failed records or encoding errors, and
 * media card results add one row per file that keeps the default count. Nothing is added unless
 * the overall result and the matching sub-result both report errors.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using Microsoft.Practices.Composite.Events;
using CalneVio.Services.Device.BackupRestore;
namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// BackupRestore Error used for display in the View
    /// </summary>
    public class BackupRestoreError
    {
        /// <summary>
        /// BackupRestoreError constructor
        /// </summary>
        public BackupRestoreError()
        {
            // Defaults to "0", so rows built without a count, such as the media card rows, still
            // show a value.
            ErrorEntries = "0";
        }

        /// <summary>
        /// Name of the database or file
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Number of error entries
        /// </summary>
        public string ErrorEntries
        {
            get;
            set;
        }
        
    }

    /// <summary>
    /// BackupRestoreError does not override equality here, so the set compares rows by reference
    /// and keeps two rows even when their name and count match.
    /// </summary>
    public class BackupRestoreErrors : HashSet<BackupRestoreError>
    {
        public BackupRestoreErrors(IBackupRestoreResults results)
        {
            //check if there are any errors
            if (results.HasErrors)
            {
                //check if the database object is not null and has any errors
                if (results.DatabaseResults != null && results.DatabaseResults.HasErrors)
                {
                    foreach (IDatabaseBackupRestoreResult databaseResult in results.DatabaseResults)
                    {
                        // A database with failed records is reported by count even if it also has
                        // an encoding error; the encoding label is only added when no records
                        // failed.
                        if (databaseResult.FailedRecords != 0)
                        {
                            BackupRestoreError error = new BackupRestoreError();
                            error.Name = databaseResult.Name;
                            // Shows successful records over the total, for example 7 successful
                            // and 3 failed gives "7/10".
                            error.ErrorEntries = string.Format("{0}/{1}", databaseResult.SuccessfulRecords, databaseResult.SuccessfulRecords + databaseResult.FailedRecords);
                            Add(error);
                        }
                        else if (databaseResult.EncodingError)
                        {
                            BackupRestoreError error = new BackupRestoreError();
                            error.Name = string.Format("{0} ({1})", databaseResult.Name, Resources.Language.BackupRestoreEncoding);
                            error.ErrorEntries = string.Format("{0}/{1}", databaseResult.SuccessfulRecords, databaseResult.SuccessfulRecords + databaseResult.FailedRecords);
                            Add(error);
                        }
                    }
                }

                if (results.MediaCardResults != null && results.MediaCardResults.HasErrors)
                {
                    // Once the media card collection reports errors, every entry in it becomes a
                    // row; the entries are not checked one by one.
                    foreach (IMediaCardBackupRestoreResult mediaCardResult in results.MediaCardResults)
                    {
                        BackupRestoreError mediaCardRestoreError = new BackupRestoreError();
                        mediaCardRestoreError.Name = mediaCardResult.Filename;
                        Add(mediaCardRestoreError);
                    }
                }
            }
        }
    }
}
