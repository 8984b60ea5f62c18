using System.Windows;
using System.Windows.Media;
using Torrora.Common.Utilities.Native;
using Torrora.Common.Utilities.Native.IO;

namespace CalneVio.Common.Utils
{
  public class Mouse
  {
    /// <summary>
    /// Gets the visual windows space position of the mouse.
    /// </summary>
	  public static Point GetMousePosition(Visual visual)
	  { 
		  // The cursor position is read in screen pixels and converted into the coordinate space
		  // of the given visual.
		  Win32Point pos = new Win32Point();
		  NativeMethods.GetCursorPos(ref pos);

		  return visual.PointFromScreen(new Point(pos.X, pos.Y));
	  }
  }
}
