/*
 * Turns device memory figures into the data behind a segmented memory bar. OnMemoryChanged hands a
 * MemoryArgs to SetMemoryInformation. That method works out the space the four categories and free
 * space share. Then, inside one InvokeHandler call, it builds a range for music, pictures, video
 * and documents in that order, stores each size and the free space on the view model, and hands
 * the ranges over with capacity and mount state. _availableSpace is state shared across those
 * steps: it is reset on each update and can be shrunk by CalculateMinimumPercentage while a
 * category is processed, so later categories divide by the reduced value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Torrora.Common.Utilities;
using CalneVio.Common.Commands;
using CalneVio.Common.Constants;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.Controllers
{
    public class MemoryController : ControllerBase
    {
        private ViewModel.MemoryViewModel ViewModel{ get; set; }
        /// <summary>
        /// Compared against fractions of _availableSpace, so 0.005 means half a percent of the bar.
        /// </summary>
        private const double MinimumPercentage = 0.005;

        /// <summary>
        /// Divisor for every category's share; set from the incoming figures on each
        /// SetMemoryInformation call.
        /// </summary>
        private long _availableSpace;

        // helper object that is used to convert from brush strings to brush objects
        private readonly BrushConverter _conv = new BrushConverter();

        public MemoryController(MemoryViewModel viewModel) : base(viewModel)
        {
            Validate.ParamNotNull(viewModel, "viewModel");

            // assign ViewModel properties
            ViewModel = viewModel;

            // Registers SelectedDeviceChanged as a handler of the shared selected-device command.
            InternalCommands.SelectedDeviceChangedCommand.RegisterCommand(
                new CommandBase(SelectedDeviceChanged));
        }

        private void SelectedDeviceChanged(Object selectedDevice)
        {
            // Only a null selection is acted on; selecting a device does not show the bar, which
            // needs a separate ShowMemoryBar call.
            if (selectedDevice == null)
                HideMemoryBar();
        }

        /// <summary>
        /// Has the event-handler shape so it can subscribe directly to a memory event; sender is
        /// ignored.
        /// </summary>
        public void OnMemoryChanged(object sender, MemoryArgs memoryArgs)
        {
            SetMemoryInformation(memoryArgs);
        }

        public void ShowMemoryBar()
        {
            InvokeHandler(() =>
            {
                ViewModel.ShowMemoryBar = true;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void HideMemoryBar()
        {
            InvokeHandler(() =>
            {
                ViewModel.ShowMemoryBar = false;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// The picture, video and document methods below follow the same steps; only the label,
        /// colour and view-model property differ.
        /// </summary>
        private void SetMusicInformation(double musicSize, ref IList<MemoryRangeViewModel> collection)
        {
            //sets the music data on the MemoryBar and creates a new MemoryRangeViewModel with that data
            var percentTakenUp = (_availableSpace != 0) ? Math.Round(musicSize / _availableSpace, 4) : 0;

            // Must run before the range is built so the raised share is the one recorded; it may
            // also lower _availableSpace for the categories handled after this one.
            CalculateMinimumPercentage(ref percentTakenUp);

            InvokeHandler(() =>
            {
                ViewModel.MusicSize = (long) musicSize;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            // The range gets the size in its incoming units and the share rounded to four places,
            // e.g. 100 out of 800 gives 0.125. With _availableSpace at zero the share is 0.
            collection.Add(CreateMemoryViewModel("Music", musicSize, percentTakenUp, MemoryBarColors.MusicMemoryBarColor));
        }

        private void SetPictureInformation(double pictureSize, ref IList<MemoryRangeViewModel> collection)
        {
            //sets the picture data on the MemoryBar and creates a new MemoryRangeViewModel with that data
            var percentTakenUp = (_availableSpace != 0) ? Math.Round(pictureSize / _availableSpace, 4) : 0;

            CalculateMinimumPercentage(ref percentTakenUp);

            InvokeHandler(() =>
            {
                ViewModel.PictureSize = (long) pictureSize;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            collection.Add(CreateMemoryViewModel("Pictures", pictureSize, percentTakenUp, MemoryBarColors.PictureMemoryBarColor));
        }

        private void SetVideoInformation(double videoSize, ref IList<MemoryRangeViewModel> collection)
        {
            //sets the video data on the MemoryBar and creates a new MemoryRangeViewModel with that data
            var percentTakenUp = (_availableSpace != 0) ? Math.Round(videoSize / _availableSpace, 4) : 0;

            CalculateMinimumPercentage(ref percentTakenUp);

            InvokeHandler(() =>
            {
                ViewModel.VideoSize = (long) videoSize;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            collection.Add(CreateMemoryViewModel("Video", videoSize, percentTakenUp, MemoryBarColors.VideoMemoryBarColor));
        }

        private void SetDocumentInformation(double documentSize, ref IList<MemoryRangeViewModel> collection)
        {
            //sets the document data on the MemoryBar and creates a new MemoryRangeViewModel with that data
            var percentTakenUp = (_availableSpace != 0) ? Math.Round(documentSize / _availableSpace, 4) : 0;

            CalculateMinimumPercentage(ref percentTakenUp);

            InvokeHandler(() =>
            {
                ViewModel.DocumentSize = (long) documentSize;
            }, System.Windows.Threading.DispatcherPriority.Normal);
            collection.Add(CreateMemoryViewModel("Document", documentSize, percentTakenUp, MemoryBarColors.DocumentMemoryBarColor));
        }

        private void SetFreeSpaceInformation(double freeSpace)
        {
            //sets the free space data on the MemoryBar
            InvokeHandler(() =>
            {
                // Free space is only stored on the view model; no range is created for it, so it
                // adds no segment to the collection.
                ViewModel.FreeSpace = (long) freeSpace;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        // does the calculations to make sure that an RangeViewModel
        // with data that takes up a very small percentage of the MemoryBar still appears on the MemoryBar
        private void CalculateMinimumPercentage(ref double percentTakenUp)
        {
            var percentTakenUpCopy = percentTakenUp;
            
            // Only shares strictly between 0 and MinimumPercentage change; a zero share stays zero
            // so an empty category still gets no width, and shares at or above the minimum pass
            // through.
            if (!(percentTakenUpCopy < MinimumPercentage) || !(percentTakenUpCopy > 0)) return;
            double difference = MinimumPercentage - percentTakenUpCopy;
            percentTakenUp = MinimumPercentage;
            // E.g. share 0.002 with _availableSpace 100000: difference 0.003, the share becomes
            // 0.005, and _availableSpace drops by Convert.ToInt64(0.003 / 100 * 100000) = 3 to
            // 99997, nudging up the shares of later categories.
            _availableSpace -= Convert.ToInt64(((difference)/100)*_availableSpace);
        }

        private void SetMemoryInformation(MemoryArgs memoryArgs)
        {
            long capacity = memoryArgs.Capacity;
            long musicSize = memoryArgs.MusicSize;
            long pictureSize = memoryArgs.PictureSize;
            long videoSize = memoryArgs.VideoSize;
            long documentSize = memoryArgs.DocumentSize;
            long freeSpace = memoryArgs.FreeSpace;
            bool drivesMounted = memoryArgs.IsDriveMounted;

            //sets minimum info
            //find the 3rd party size (anything that's not in the categories above)
            var thirdPartySize = capacity - musicSize - pictureSize - videoSize - documentSize - freeSpace;
            // Capacity minus third-party space equals music + pictures + video + documents + free.
            // E.g. capacity 1000 with 100, 50, 200, 50 and 400 gives third-party 200 and 800 here.
            // If those parts sum above Capacity, third-party comes out negative and this value
            // exceeds Capacity.
            _availableSpace = capacity - thirdPartySize;

            InvokeHandler(() =>
            {
                // A new list on every update; ranges are appended in the order of the four calls
                // below.
                IList<MemoryRangeViewModel> collection = new List<MemoryRangeViewModel>();

                SetMusicInformation(musicSize, ref collection);
                SetPictureInformation(pictureSize, ref collection);
                SetVideoInformation(videoSize, ref collection);
                SetDocumentInformation(documentSize, ref collection);
                SetFreeSpaceInformation(freeSpace);

                // All ranges are handed over in one call after the four categories have been
                // built.
                ViewModel.AddAllMemoryRangeViewModels(collection);
                ViewModel.Capacity = capacity;
                ViewModel.DrivesMounted = drivesMounted;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private MemoryRangeViewModel CreateMemoryViewModel(string displayName, double usedSize, double percentTakenUp, string brushColor)
        {
            // MemoryBarColors strings are parsed for each range; the as cast yields null if the
            // converter returns something other than a SolidColorBrush.
            var brush = _conv.ConvertFromString(brushColor) as SolidColorBrush;

            return new MemoryRangeViewModel(displayName)
            {
                Size = CreateSizeString(usedSize),
                Brush = brush, 
                Percent = percentTakenUp
            };
        }

        private string CreateSizeString(double sizeInMb)
        {
            // Values above 999 are divided by 1024 and rounded to two places, e.g. 1500 shows as
            // 1.46 and 2048 as 2; values of 999 and below are shown unchanged.
            var displaySize = (sizeInMb > 999) ? Math.Round(sizeInMb / 1024, 2) : sizeInMb;
            return string.Format(Language.MemoryCapacityFormat, displaySize, DetermineUnitSymbol(sizeInMb));
        }

        private string DetermineUnitSymbol(double value)
        {
            // Above 999 the GB symbol is chosen, and CreateSizeString divides the value to
            // match.
            return (value > 999) ? Language.___GB : Language.___MB;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // The view-model reference is dropped only on the explicit dispose path, before
                // the base class does its own cleanup.
                ViewModel = null;
            }

            base.Dispose(isDisposing);
        }
    }

    /// <summary>
    /// This datatype is used to carry the device memory information through the eventing system.
    /// </summary>
    public class MemoryArgs : EventArgs
    {
        /// <summary>
        /// SetMemoryInformation treats whatever Capacity leaves over after the five sizes below as
        /// third-party space.
        /// </summary>
        public long Capacity { get; set; }
        public long MusicSize { get; set; }
        public long PictureSize { get; set; }
        public long VideoSize { get; set; }
        public long DocumentSize { get; set; }
        public long FreeSpace { get; set; }
        /// <summary>
        /// Copied unchanged to the view model's DrivesMounted.
        /// </summary>
        public bool IsDriveMounted { get; set; }
    }
}
