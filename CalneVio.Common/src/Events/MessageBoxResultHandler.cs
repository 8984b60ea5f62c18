/*
 * Callback that receives a WPF MessageBoxResult value, such as OK or Cancel.
 */
using System.Windows;

namespace CalneVio.Common.Events
{
    public delegate void MessageBoxResultHandler(MessageBoxResult result);
}
