/*
 * Addresses records awaiting delete confirmation by a contract id and app id pair, giving a count,
 * record ids by index, and per-record actions that can be set one at a time, set for all, or
 * cleared.
 */
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.General;

namespace iAnywhere.SyncApi.SyncActions
{
    public interface IDeleteConfirmation
    {
        int GetCount(int contractId, int appId);
        string GetRecordId(int contractId, int appId, int index);
        DeleteConfirmation.DeleteRecordAction GetAction(int contractId, int appId, string fieldId);
        bool SetAction(int contractId, int appId, string fieldId, DeleteConfirmation.DeleteRecordAction action);
        bool SetAllActions(int contractId, int appId, DeleteConfirmation.DeleteRecordAction action);
        bool ClearActions(int contractId, int appId);
    }
}
