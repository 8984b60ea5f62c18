using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace CalneVio.Common.Behaviors
{
    /// <summary>
    /// CreateInstanceCore returns this type so that Freezable clones, such as those made for a
    /// style, keep the collection type.
    /// </summary>
    public class StylizedBehaviorCollection : FreezableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new StylizedBehaviorCollection();
        }
    }

    /// <summary>
    /// An attached property that a Style can set; its behaviors are copied into the element's
    /// Interaction behaviors.
    /// </summary>
    public static class StylizedBehaviors
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("Behaviors",
                typeof (StylizedBehaviorCollection),
                typeof (StylizedBehaviors),
                new FrameworkPropertyMetadata(null,
                    new PropertyChangedCallback(OnBehaviorsChanged)));

        // Each element gets its own clone of a behavior; the clone keeps the behavior it was made
        // from here, so the clones can be found again when the collection changes.
        private static readonly DependencyProperty OriginalBehaviorProperty =
            DependencyProperty.RegisterAttached("OriginalBehavior", typeof (Behavior), typeof (StylizedBehaviors));

        public static StylizedBehaviorCollection GetBehaviors(DependencyObject d)
        {
            return (StylizedBehaviorCollection) d.GetValue(BehaviorsProperty);
        }

        public static void SetBehaviors(DependencyObject d, StylizedBehaviorCollection value)
        {
            d.SetValue(BehaviorsProperty, value);
        }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = d as UIElement;
            if (uiElement == null)
            {
                return;
            }

            var behaviors = Interaction.GetBehaviors(uiElement);
            var newBehaviorCollection = e.NewValue as StylizedBehaviorCollection;
            var oldBehaviorCollection = e.OldValue as StylizedBehaviorCollection;

            // The same collection instance means nothing changes.
            if (oldBehaviorCollection == newBehaviorCollection)
            {
                return;
            }

            // Only clones of behaviors from the old collection are removed, so behaviors attached
            // by other means stay.
            if (oldBehaviorCollection != null)
            {
                foreach (var b in oldBehaviorCollection)
                {
                    var index = behaviors.IndexOf(behaviors.FirstOrDefault(x => x.GetValue(OriginalBehaviorProperty) == b));
                    if (index >= 0)
                    {
                        behaviors.RemoveAt(index);
                    }
                }
            }

            if (newBehaviorCollection != null)
            {
                foreach (var b in newBehaviorCollection)
                {
                    // Behaviors already present are skipped so they are never attached twice. A style
                    // shares one collection among its elements, and a behavior attaches to one
                    // element only, so each element gets a clone.
                    var index = behaviors.IndexOf(behaviors.FirstOrDefault(x => x.GetValue(OriginalBehaviorProperty) == b));
                    if (index < 0)
                    {
                        var clone = (Behavior) b.Clone();
                        clone.SetValue(OriginalBehaviorProperty, b);
                        behaviors.Add(clone);
                    }
                }
            }
        }
    }
}
