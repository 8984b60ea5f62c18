using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CalneVio.Services.Logging;

namespace CalneVio.Common.Utils
{
  /// <summary>
  /// Change events are raised on the application dispatcher captured at construction, so
  /// Application.Current must exist when an instance is created.
  /// </summary>
  public class SafeObservableCollection<T> : ObservableCollection<T> 
  {
    private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

    public SafeObservableCollection() {}

    public SafeObservableCollection(IEnumerable<T> collection) : base(collection) { }

    /// <summary>
    /// Change events are raised at the dispatcher priority of the options.
    /// </summary>
    public SafeObservableCollection(SafeObservableCollectionOptions options)
    {
      _priority = options.DispatcherPriority;
    }

    /// <summary>
    /// Removes the items that match; CollectionChanged is raised once.
    /// </summary>
    public void RemoveWhere(Predicate<T> match)
    {
      var remaining = new List<T>();
      bool removed = false;
      foreach (var item in this)
      {
        if (match(item))
        {
          removed = true;
        }
        else
        {
          remaining.Add(item);
        }
      }

      if (!removed)
      {
        return;
      }

      _suppressNotification = true;
      try
      {
        Clear();
        foreach (var item in remaining)
        {
          Add(item);
        }
      }
      finally
      {
        _suppressNotification = false;
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }
    }

    /// <summary>
    /// A copy of the items, safe to enumerate while the collection changes.
    /// </summary>
    public List<T> SafeCopyToList()
    {
      return new List<T>(this);
    }

    /// <summary>
    /// Adds the collection in range mode. The CollectionChanged is only raised once.
    /// Please make sure that the list is not the collection itself.
    /// </summary>
    /// <param name="list">the list which will be added to this collection.</param>
    /// <exception cref="ArgumentNullException">if list is null</exception>
    public void AddRange(IEnumerable<T> list)
    {
      if (list == null)
      {
        throw new ArgumentNullException("list");
      }

      // Count and indexer property notifications are also suppressed while items are added.
      _suppressNotification = true;

      try
      {
        foreach (var item in list)
        {
          Add(item);
        }
      }
      finally
      {
        _suppressNotification = false;
        // A single Reset is raised even if the list was empty or the enumeration threw partway.
        var newArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
        OnCollectionChanged(newArgs);
      }
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (_suppressNotification)
        return;

      if(Thread.CurrentThread == _dispatcher.Thread)
      {
        base.OnPropertyChanged(e);
        return;
      }

      // Invoke blocks the calling thread until the handlers have run on the dispatcher thread.
      _dispatcher.Invoke(new Action(() => base.OnPropertyChanged(e)), _priority);
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (_suppressNotification)
        return;

      if(Thread.CurrentThread == _dispatcher.Thread)
      {
        base.OnCollectionChanged(e);
        return;
      }

      _dispatcher.Invoke(new Action(() => base.OnCollectionChanged(e)), _priority);
    }

    private bool _suppressNotification;

    private readonly DispatcherPriority _priority = DispatcherPriority.Send;
  }
}
