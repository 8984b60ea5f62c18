/*
 * Selects which piece of Wi-Fi server status a converter returns: image URL, one of the texts,
 * tooltip visibility or content.
 */
using System.Windows;

namespace CalneVio.Media.Converters
{
    #region WifiServerStatusConverterReturnType enum

    public enum WifiServerStatusConverterReturnType
    {
        ImageUrl,
        StatusText,
        ToolTipText,
        MenuText,
        ToolTipVisibility,
        Content
    }

    #endregion
}
