/*
 * Adds an adorner to an element's adorner layer, removes one, or clears them all. Each method
 * looks up the layer first and does nothing when GetAdornerLayer finds none, as when no adorner
 * decorator lies above the element.
 */
using System.Windows;
using System.Windows.Documents;

namespace CalneVio.Common.Adorners
{
    /// <summary>
    /// Adds adorners to an element's adorner layer and takes them off again.
    /// </summary>
    public static class AdornerExtensions
    {
        public static void AddAdorner(this UIElement element, Adorner adorner)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer != null)
            {
                layer.Add(adorner);
            }
        }

        public static void RemoveAdorner(this UIElement element, Adorner adorner)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer != null)
            {
                layer.Remove(adorner);
            }
        }

        public static void ClearAdorners(this UIElement element)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
            {
                return;
            }
            // Only adorners attached to this element are taken, so others in the shared layer
            // stay. GetAdorners returns null when the element has none, hence the check.
            Adorner[] adorners = layer.GetAdorners(element);
            if (adorners == null)
            {
                return;
            }
            foreach (Adorner adorner in adorners)
            {
                layer.Remove(adorner);
            }
        }
    }
}
