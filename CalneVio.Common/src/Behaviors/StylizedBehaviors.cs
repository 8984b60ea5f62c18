using System;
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

            // Only behaviors from the old collection are removed, so behaviors attached by other
            // means stay.
            if (oldBehaviorCollection != null)
            {
                foreach (var b in oldBehaviorCollection)
                {
                    var index = behaviors.IndexOf(b);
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
                    // Behaviors already present are skipped so they are never attached twice.
                    var index = behaviors.IndexOf(b);
                    if (index < 0)
                    {
                        behaviors.Add(b);
                    }
                }
            }
        }
    }
}
