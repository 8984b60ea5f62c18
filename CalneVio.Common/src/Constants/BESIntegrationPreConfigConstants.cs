using Torrora.Common.Utilities.Attributes;
namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Constants for BES Preconfiguration
    /// </summary>
    [CoverageExclude]
    public static class BesIntegrationPreConfigConstants
    {
        #region Init
        /// <summary>
        /// Targte preconfigured data does not exist on the device 
        /// </summary>
        public const int TypeNone = -1;

        /// <summary>
        /// Preconfigured device data Type for Exchange 
        /// </summary>
        public const int TypeExchange = 0;

        /// <summary>
        /// Preconfigured device data Type for Domino 
        /// </summary>
        public const int TypeDomino = 1;
        #endregion
    }
}
