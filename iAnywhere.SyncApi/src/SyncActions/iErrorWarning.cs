/*
 * Describes one error or warning with its message, record data, type, contract and app ids; Action
 * is its only settable member.
 */
using System;
using NorriRix;

namespace iAnywhere.SyncApi.SyncActions
{
    public interface IErrorWarning
    {
        string ToString();

        String RecordData { get; }
        String Message { get; }
        ErrorWarning.EWType RecordType { get; }
        ErrorWarning.EWAction Action { get; set; }

        Int32 AppId { get; }
        Int32 ContractId { get; }

        String ApplicationDisplayName { get; }

        Boolean IsNew { get; }

        Int32 RecordAppId { get; }
    }
}
