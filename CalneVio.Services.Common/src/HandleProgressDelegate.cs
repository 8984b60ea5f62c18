/*
 * Callback signatures that receive progress information and return a bool.
 */
namespace CalneVio.Services.Common
{
    public delegate bool HandleProgressDelegate(IProgressInformation progress);
    public delegate bool HandleProgressDelegate<T>(T progress) where T : IProgressInformation;
}
