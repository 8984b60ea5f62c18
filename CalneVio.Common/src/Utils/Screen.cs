using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalneVio.Common.Utils
{
  public class Screen
  {
    /// <summary>
    /// Gets the actual visible rect of a element in screen coordinates. <para/>
    /// If the element is partially out of screen the visible area is reduced to the part which is actually visible to the user.
    /// </summary>
    public static Rect GetScreenRect(FrameworkElement frameworkElement)
    {
      // An element that is not in a presentation source, such as one not yet shown in a window,
      // gives Rect.Empty.
      PresentationSource presentationSource = PresentationSource.FromVisual(frameworkElement);

      if (presentationSource == null)
      {
        return Rect.Empty;
      }

      // this is the rootvisual we want our Element to be inside
      // we will use this as base
      var rootVisual = presentationSource.RootVisual;

      // this is the Point representing the top left corner of our Element
      // it's transfomed onto the space of our rootVisual
      // first we get the transformation object that can tell us about our FrameworkElements positon
      // via TransformToAncestor()
      var transform = frameworkElement.TransformToAncestor(rootVisual);

      // I now calculate the Points representing of the top left corner
      // and the bottom right corner of the FrameworkElement
      // this is done by Transforming the points (0,0) and (Width, Height) of our FrameworkElement
      // transform is the according transformation that can tell us more, these informations we want to have
      // here we finally tell the transformation, that we want to get the points in the root visual
      Point topLeftCorner = transform.Transform(new Point(0, 0));
      // The corners are in the root visual's coordinate space, not screen pixels. A Rect built
      // from two points is normalized, so the order of the corners does not matter.
      Point bottomRightCorner = transform.Transform(new Point(frameworkElement.ActualWidth, frameworkElement.ActualHeight));

      //we now finally define our return rect, representing the exact bounds
      var result = new Rect(topLeftCorner, bottomRightCorner);

      //now iterate up the VisualTree to find a parent, 
      // containing our FrameworkElement, which may be offscreen
      for (DependencyObject visual = VisualTreeHelper.GetParent(frameworkElement);
           visual != null;
           visual = VisualTreeHelper.GetParent(visual))
      {
        // only Visuals are parented through VisualTree
        // if our VisualTree.GetParent() returns DependencyObjects,
        // in this case they are always Visuals, we can skip anything else
        var childAsVisual = visual as Visual;

        if (childAsVisual == null)
        {
          continue;
        }

        //we are currently using Controls as parent
      
        var childAsControl = visual as Control;

        // take the next parent to see further if none is a Control
        // never break, but continue if null is provided, 
        // because we just want to skip anything else and never wannt to break

        //we will once get null, don't worry about the loop
        //once we reach our root, where VisualTreeHelper.GetParent() will just return null
        //so we can see that we are finished and break


        if (childAsControl == null)
        {
          // Only Controls clip the result, so panels, decorators and other plain visuals in
          // between are passed over.
          continue;
        }
        
        //handle the intersection between our new control and the resulting rect
        //to be a container window

        //following goes with the same description as above ;)
        transform = childAsVisual.TransformToAncestor(rootVisual);
        topLeftCorner = transform.Transform(new Point(0, 0));
        bottomRightCorner = transform.Transform(new Point(childAsControl.ActualWidth,
                                                          childAsControl.ActualHeight));

        // Each Control ancestor's bounds are built the same way in root visual space. Once an
        // ancestor does not overlap, the result stays Rect.Empty.
        var other = new Rect(topLeftCorner, bottomRightCorner);

        //we analysed each parent Rect and intersect our resulting Rect as long as
        //as we got at the end the maximum visible Rect of our element

        result.Intersect(other);
      }

      return result;
    }
  }
}
