/*
 * Lists fields through a count, lookup by id, and a First/Next cursor held in the object.
 */
using NorriRix;

namespace iAnywhere.SyncApi
{
    public interface IFieldList
    {
        int Count { get; }
        object GetFieldList();
        Field GetFirstField();
        Field GetNextField();
        Field GetField(string fieldId);
    }
}
