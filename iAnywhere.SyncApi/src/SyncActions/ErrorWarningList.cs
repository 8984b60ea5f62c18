using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using NorriRix;

namespace iAnywhere.SyncApi.SyncActions
{
    /// <summary>
    /// The <see cref="ErrorWarningList"/> object is a cache of the list of all sync errors and
    /// conflict warnings for the current profile.  <para />
    /// Note: Conflicts occur when the same record has been changed in both databases since
    /// the last time those records were consolidated.   <para />
    /// Example code shows how to iterate of the list and get information about the errors and warnings.
    /// </summary>
    /// <example>
    /// <!-- CSharp -->
    /// <code>
    /// try
    /// {
    ///     //Get a list of all the errors and conflicts
    ///     ErrorWarningList errorList = SyncAPI.ActiveSyncObject.GetListOfErrorsAndWarnings();
    ///                 
    ///     if (errorList.Count == 0)
    ///     {
    ///         MessageBox.Show("No Errors or Warnings", "Error");
    ///     }
    ///     else
    ///     {
    ///         string textMessage;
    ///         ErrorWarning aConflict = errorList.GetFirstErrorOrWarning();
    ///         while (aConflict != null)
    ///         {
    ///             //Display a Message Box (or call a form) to inform user of history error
    ///             textMessage = aConflict.ErrorMessage;
    ///             MessageBox.Show(textMessage, "Error");
    ///             aConflict = errorList.GetNextErrorOrWarning();
    ///         }
    ///     }
    /// }
    /// catch (Exception ex)
    /// {
    ///     MessageBox.Show(ex.Message, "Exception");
    /// }
    /// </code>
    /// 
    /// <!-- VB -->
    /// <code>
    /// Try
    ///     'Get a list of all the errors and conflicts
    ///     Dim errorList As ErrorWarningList
    ///     errorList = SyncAPI.ActiveSyncObject.GetListOfErrorsAndWarnings()
    ///     
    ///     If errorList.Count = 0 Then
    ///         MsgBox("No Errors or Warnings", vbOKOnly)
    ///     Else
    ///         Dim textMessage As Object
    ///         Dim aConflict As ErrorWarning
    ///         aConflict = errorList.GetFirstErrorOrWarning
    ///         While aConflict IsNot Nothing
    ///             ' Show a message box (or call a form) to inform user of history error
    ///             textMessage = aConflict.ErrorMessage
    ///             MsgBox(textMessage, vbOKOnly, "Error")
    ///             aConflict = errorList.GetNextErrorOrWarning
    ///         End While
    ///     End If
    ///     
    ///     
    /// Catch Ex As Exception
    ///     MsgBox(Ex.Message, vbOK, "Exception")
    /// End Try
    /// </code>
    /// 
    /// <!-- MANAGED C++ -->
    /// <code>
    /// try
    /// {
    ///     //Get a list of all the errors and conflicts
    ///     ErrorWarningList errorList = SyncAPI.ActiveSyncObject.GetListOfErrorsAndWarnings();
    /// 
    ///     if (errorList.Count == 0)
    ///     {
    ///         MessageBox::Show("No Errors or Warnings", "Error");
    ///     }
    ///     else
    ///     {
    ///         ErrorWarning* aConflict;
    /// 
    ///         aConflict = errorList.GetFirstErrorOrWarning();
    ///         while (aConflict != NULL)
    ///         {
    ///             //Display a Message Box (or call a form) to inform user of history error
    ///             String* textMessage = aConflict->ErrorMessage;
    ///             MessageBox::Show(textMessage, "Error");
    ///             aConflict = errorList.GetNextErrorOrWarning();
    ///         }
    ///     }
    /// }
    /// catch (Exception* ex)
    /// {
    ///     System::Windows::Forms::MessageBox::Show(ex->Message, "Exception");
    /// }
    /// </code>
    /// </example>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IErrorWarningList))]
    public class ErrorWarningList : IErrorWarningList
    {
        /// <summary>
        /// Built once by the constructor and never refreshed from the engine afterwards, so the
        /// list reflects the errors and warnings present when this object was created.
        /// </summary>
        private List<ErrorWarning> errorWarningList;
        /// <summary>
        /// Shared cursor for GetFirstErrorOrWarning and GetNextErrorOrWarning; two callers
        /// iterating the same instance will advance each other's position.
        /// </summary>
        private int Index;
        /// <summary>
        /// Kept so ClearAllNewFlags can reach the engine's error information again after
        /// construction.
        /// </summary>
        private IRXCPCSync3ConflictsAndErrors engineConflictsAndErrors;


        internal ErrorWarningList(IRXCPCSync3ConflictsAndErrors engineConflictsAndErrors)
        {
            // Any failure while reading the engine leaves the list holding whatever was added
            // before the failure, possibly empty, and no error is reported to the caller.
            try
            {
                errorWarningList = new List<ErrorWarning>();
                this.engineConflictsAndErrors = engineConflictsAndErrors;

                // Only contracts whose IsSelected is non-zero contribute; an unselected contract's
                // errors never appear, even if the engine holds some.
                foreach (IRContract3 aContract in SyncObject.Instance._currentEngineProfile.Contracts)
                {
                    if (aContract.IsSelected != 0)
                    {
                        IRErrorInformation errorInfo = engineConflictsAndErrors.get_ErrorInformation(aContract.Id);

                        // Errors and warnings are counted together because AddErrorsOrWarnings
                        // reads both through the same record index range. For example, 2 errors
                        // and 3 warnings give indexes 0 to 4.
                        int totalErrorCount = errorInfo.get_ErrorCount(aContract.App1Id);
                        totalErrorCount += errorInfo.get_WarningCount(aContract.App1Id);

                        if (totalErrorCount > 0)
                        {
                            AddErrorsOrWarnings(errorInfo, aContract.App1Id, aContract.Id, totalErrorCount);
                        }

                        // The same count is repeated for the second application of the contract,
                        // so one contract can add entries under both App1Id and App2Id.
                        totalErrorCount = errorInfo.get_ErrorCount(aContract.App2Id);
                        totalErrorCount += errorInfo.get_WarningCount(aContract.App2Id);

                        if (totalErrorCount > 0)
                        {
                            AddErrorsOrWarnings(errorInfo, aContract.App2Id, aContract.Id, totalErrorCount);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appends errorCount entries for one application of one contract, labelling each with that
        /// application's display name.
        /// </summary>
        private void AddErrorsOrWarnings(IRErrorInformation errorInfo, int appId, int contractId, int errorCount)
        {
            string syncAppDisplayName;
            Contracts.Contract contract = SyncAPI.ActiveProfile.GetContractById(contractId);

            // An appId that is not the contract's other trans id is given the default
            // application's display name.
            if (appId == contract.GetOtherTransId())
            {
                syncAppDisplayName = contract.OtherSyncAppDisplayName;
            }
            else
            {
                syncAppDisplayName = contract.DefaultSyncAppDisplayName;
            }

            // Assumes errorInfo.get_RecordId accepts every index from 0 to errorCount - 1 for this
            // appId. If it throws, the constructor's catch stops all remaining contracts as well.
            for (int currentErrorIndex = 0; currentErrorIndex < errorCount; currentErrorIndex++)
            {
                string recordId = errorInfo.get_RecordId(appId, currentErrorIndex);
                ErrorWarning errorOrWarning = new ErrorWarning(errorInfo, contractId, appId, recordId, syncAppDisplayName);
                errorWarningList.Add(errorOrWarning);
            }
        }

        /// <summary>
        /// A list containing error conflict warnings.
        /// </summary>
        public object ErrorsAndWarningsList
        {
            // Returns the live internal list rather than a copy, so changes made through it are
            // visible to Count and the iteration methods.
            get { return errorWarningList; }
        }

        /// <summary>
        /// Gets the count of elements in the list.
        /// </summary>
        /// <returns>the count of elements in the list</returns>
        public int Count
        {
            get { return errorWarningList.Count; }
        }

        /// <summary>
        /// Sets a pointer to the first <see cref="ErrorWarning"/> in the list of errors and returns the 
        /// first pointer to the first error in the list. Once this object is found, <see cref="GetNextErrorOrWarning"/> can
        /// be called to get subsequent <see cref="ErrorWarning"/> objects until all objects in the list are returned.
        /// </summary>
        /// <returns>object of the first <see cref="ErrorWarning"/></returns>
        public ErrorWarning GetFirstErrorOrWarning()
        {
            // Resetting to zero before delegating is what lets GetFirstErrorOrWarning restart an
            // iteration that had already reached the end.
            Index = 0;
            return GetNextErrorOrWarning();
        }

        /// <summary>
        /// Returns a pointer to the next <see cref="ErrorWarning"/> in the list.
        /// </summary>
        /// <returns>pointer to an <see cref="ErrorWarning"/> or a NULL pointer if there are no objects
        /// left in the list</returns>
        public ErrorWarning GetNextErrorOrWarning()
        {
            if (Index < errorWarningList.Count)
            {
                // Post-increment returns the current item and leaves the cursor on the next one.
                // Once the end is reached, null is returned until GetFirstErrorOrWarning is
                // called.
                return errorWarningList[Index++];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds an <see cref="ErrorWarning"/> to the list.
        /// </summary>
        /// <param name="anErrorOrWarning">the <see cref="ErrorWarning"/> value to add</param>
        /// <returns>the count of <see cref="ErrorWarning"/> objects in the list after adding the latest one</returns>
        public int AddErrorOrWarning(ErrorWarning anErrorOrWarning)
        {
            // Entries added here exist only in this cached list and are not written back to the
            // engine.
            errorWarningList.Add(anErrorOrWarning);
            return errorWarningList.Count;
        }

        /// <summary>
        /// Clears all members from the list.
        /// </summary>
        public void Clear()
        {
            // Only the cached list is emptied; the engine's errors and their new flags are
            // unchanged.
            errorWarningList.Clear();
        }

        /// <summary>
        /// Clears the 'new' flag from all the <see cref="ErrorWarning"/> objects in the list in one call.
        /// </summary>
        public void ClearAllNewFlags()
        {
            try
            {
                // Walks the profile's contracts again at call time instead of using the cached
                // entries, so new flags are cleared for every currently selected contract,
                // including ones added after this list was built.
                foreach (IRContract3 aContract in SyncObject.Instance._currentEngineProfile.Contracts)
                {
                    if (aContract.IsSelected != 0)
                    {
                        IRErrorInformation errorInfo = engineConflictsAndErrors.get_ErrorInformation(aContract.Id);
                        // Failures are swallowed here as well, so a call that stops partway gives
                        // the caller no sign that some contracts were left unchanged.
                        errorInfo.ClearAllNewFlags();
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
