/*
 * Describes one record conflict between two applications, exposing each side's app id, display
 * name, record id, status and record text, along with Goto methods and per-side resolution
 * choices. Fields and options are read through First/Next pairs that take no position argument.
 * The position must therefore live in the implementing object, and each First call has to come
 * before its matching Next calls.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.SyncActions
{
    public interface IConflict
    {
        string ToString();

        Int32 GetApplication1Id();
        Int32 GetApplication2Id();

        String GetApplication1DisplayName();
        String GetApplication2DisplayName();

        String GetApplication1RecordId();
        String GetApplication2RecordId();

        SyncObject.eRecordStatus GetApplication1RecordStatus();
        SyncObject.eRecordStatus GetApplication2RecordStatus();

        String GetApplication1Record();
        String GetApplication2Record();

        bool GotoApplication1Record();
        bool GotoApplication2Record();

        /// <summary>
        /// Field data comes back through four ref strings, so C# requires each argument to be a
        /// definitely assigned variable before the call.
        /// </summary>
        bool GetFirstFieldInformationAndValueAsString(ref string fieldName, ref string fieldId, ref string linkedFieldId, ref String fieldValue);
        bool GetNextFieldInformationAndValueAsString(ref string fieldName, ref string fieldId, ref string linkedFieldId, ref String fieldValue);

        Conflict.eConflictResolutionOptions GetResolutionActionForApp1();
        Conflict.eConflictResolutionOptions GetResolutionActionForApp2();

        Boolean SetResolutionActionForApp1(Conflict.eConflictResolutionOptions resolutionOptions);
        Boolean SetResolutionActionForApp2(Conflict.eConflictResolutionOptions resolutionOptions);

        /// <summary>
        /// The option sets come back as an untyped Object that callers must cast; the First/Next
        /// methods below walk the options as typed enum values instead.
        /// </summary>
        Object GetResolutionOptionsForApp1();
        Object GetResolutionOptionsForApp2();

        Conflict.eConflictResolutionOptions GetFirstconflictResolutionOptionForApp1();
        Conflict.eConflictResolutionOptions GetFirstconflictResolutionOptionForApp2();

        Conflict.eConflictResolutionOptions GetNextconflictResolutionOptionForApp1();
        Conflict.eConflictResolutionOptions GetNextconflictResolutionOptionForApp2();

        Boolean IsApp1ConflictResolved();
        Boolean IsApp2ConflictResolved();

        Boolean SetApp1ConflictResolved(Boolean isResolved);
        Boolean SetApp2ConflictResolved(Boolean isResolved);
    }
}
