/*
 * Decides whether a device model name is supported by checking it against a fixed list of rejected
 * model names.
 */
namespace Torrora.Media.Device
{
    public class DeviceSupport
    {
	     
        private readonly string[] _unsupportedModels = 
								{
								    "8700",
								    "8700c",
								    "8700g",
								    "8700r",
								    "8700e",
								    "7130",
								    "7100",
								    "7100i",
								    "7100t",
								    "7250",
								    "7290",
								    "7700",
								    "7510",
								    "7200",
								    "6700",
								    "6510",
								    "6200",
								    "5810",
								    "5790",
								    "857",
								    "957",
								    "850",
								    "950"							
								};
		
        /// <summary>
        /// A null or empty model counts as unsupported. String.Equals is ordinal and
        /// case-sensitive, so "8700c" is rejected while "8700C" or " 8700c" passes as supported.
        /// </summary>
        public virtual bool IsSupported(string model)
        {
            if (string.IsNullOrEmpty(model))
                return false;

            foreach (string unsupported in _unsupportedModels)
            {
                if (unsupported.Equals(model))
                    return false;
            }
            return true;
        }
    }
}
