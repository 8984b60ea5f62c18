/*
 * Keeps errors and warnings with a count and an untyped whole-list view, a First/Next cursor held
 * in the object, and methods to add, clear, or reset IsNew flags.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.SyncActions
{
    public interface IErrorWarningList
    {
        Object ErrorsAndWarningsList { get; }

        int Count { get; }

        ErrorWarning GetFirstErrorOrWarning();
        ErrorWarning GetNextErrorOrWarning();

        int AddErrorOrWarning(ErrorWarning anErrorOrWarning);

        void Clear();

        void ClearAllNewFlags();
    }
}
