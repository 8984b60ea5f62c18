namespace CalneVio.Media.ViewModel
{
    // Generic interface for implementing the IFilter pattern and allows for indirect composition of view models
    // allowing pieces of the ui to be reused without complex inheritance hierarchies being created.   The IFilter
    // interface defines a standard way of accessing the filtering information
    public interface IFilter<T>
    {
        /// <summary>
        /// Returns true when the item should stay visible.
        /// </summary>
        bool Apply(T item);
    }

    // Generic interface for implementing the IFilterableContent pattern and allows for indirect composition of view models
    // allowing PLV UI pieces to be reused without complex inheritance hierarchies being created.   The IFilterableContent
    // interface defines a standard way of accessing the filtering information
    public interface IFilterableContent<TypeOfFilter>
    {
        /// <summary>
        /// The member is write-only, so the content receives a filter but does not expose it back.
        /// </summary>
        IFilter<TypeOfFilter> Filter { set; }
    }
}
