using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// A command with the name (and icon) it is shown with, e.g. a navigation entry.
    /// </summary>
    public class CommandViewModel : ViewModelBase
    {
        public CommandViewModel(string displayName, ICommand command)
            : this(displayName, command, (string)null)
        {
        }

        public CommandViewModel(string displayName, ICommand command, string imagePath)
        {
            DisplayName = displayName;
            Command = command;
            ImagePath = imagePath;
        }

        public CommandViewModel(string displayName, ICommand command, List<BitmapImage> images)
            : this(displayName, command, (string)null)
        {
            Images = images;
        }

        public ICommand Command { get; private set; }

        /// <summary>Pack URI of the icon.</summary>
        public string ImagePath { get; private set; }

        /// <summary>The icons of the entry's states.</summary>
        public List<BitmapImage> Images { get; private set; }

        /// <summary>Data carried with the command (e.g. whether a wizard's Next is enabled).</summary>
        public object Metadata
        {
            get { return _metadata; }
            set
            {
                _metadata = value;
                OnPropertyChanged("Metadata");
            }
        }

        private object _metadata;
    }

    /// <summary>
    /// A CommandViewModel that carries the item it stands for.
    /// </summary>
    public class CommandViewModel<T> : CommandViewModel
    {
        public CommandViewModel(string displayName, ICommand command, T metadata)
            : base(displayName, command)
        {
            base.Metadata = metadata;
        }

        public new T Metadata
        {
            get { return (T)base.Metadata; }
        }

        /// <summary>The carried item (the name the Documents feature uses).</summary>
        public T MetadataAsT
        {
            get { return Metadata; }
        }
    }
}
