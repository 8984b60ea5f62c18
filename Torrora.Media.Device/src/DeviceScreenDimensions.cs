/*
 * Immutable holder for a device screen's height and width. The constructor takes height before
 * width, which is the reverse of the property order.
 */
namespace Torrora.Media.Device
{
    public class DeviceScreenDimensions
    {
        public DeviceScreenDimensions(int screenHeight, int screenWidth)
        {
            _screenHeight = screenHeight;
            _screenWidth = screenWidth;
        }

        public int Height
        {
            get
            {
                return _screenHeight;
            }
        }
		
        public int Width
        {
            get
            {
                return _screenWidth;
            }
			
        }
		
        private readonly int _screenHeight;
        private readonly int _screenWidth;
		
    }
}
