using System.Windows;

namespace CalneVio.Common.Handlers
{
    /// <summary>
    /// Selects the items of a view that a rubber band covers; RubberBandBehavior reports the band's
    /// area as it is dragged.
    /// </summary>
    public abstract class RubberBandHandler
    {
        protected RubberBandHandler()
        {
            IsRubberBandEnabled = true;
        }

        /// <summary>Whether a press starts a rubber band (false while a press should click or drag an item).</summary>
        public bool IsRubberBandEnabled { get; set; }

        /// <summary>
        /// Updates the selection for the band's area (in scrolled content coordinates); the first
        /// update of a drag has isInitialUpdate set.
        /// </summary>
        internal virtual void UpdateSelection(Rect selectionArea, RubberBandUpdateMode updateMode, bool isInitialUpdate)
        {
        }
    }
}
