using System.ComponentModel;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Progress of an operation as progress views show it; changes are announced through
    /// PropertyChanged with the property's name.
    /// </summary>
    public interface INotifyProgress : INotifyPropertyChanged
    {
        string Description { get; }

        string DescriptionBody { get; }

        string Details { get; }

        string ToastDescription { get; }

        /// <summary>0 to 100.</summary>
        double ProgressPercentage { get; }

        long EstimatedTimeToCompletion { get; }

        /// <summary>The share of this operation in a combined progress.</summary>
        double ProgressWeight { get; }

        bool CanBeCancelled { get; }

        void Cancel(object sender);
    }

    /// <summary>
    /// Marks an object whose state can be checked before it is used (view models of pages and tasks).
    /// </summary>
    public interface IValidatable
    {
    }
}
