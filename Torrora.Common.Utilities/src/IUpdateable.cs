/*
 * Lets an object refresh its state from a T holding newer information.
 */
namespace Torrora.Common.Utilities
{
    public interface IUpdateable<T>
    {
        void Update(T objectWithNewInformation);
    }
}
