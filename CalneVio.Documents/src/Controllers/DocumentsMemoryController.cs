/*
 * Works out how much of a drive volume is used and how much is free, and publishes two bars, used
 * and available, to a MemoryViewModel. The constructor runs the calculation once. Sizes are
 * computed on the calling thread and the view model is written inside InvokeHandler. Free space is
 * reduced by a fixed reserve, and when the retail size derived from the internal capacity is
 * larger than the reported capacity, the difference is counted as used. CreateMemoryModel and
 * DetermineUnitSymbol turn each megabyte value into a label in MB or GB.
 */
namespace CalneVio.Documents.Controllers
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using Torrora.Common.Utilities;
    using CalneVio.Common;
    using CalneVio.Common.Converters;
    using CalneVio.Common.Resources;
    using CalneVio.Common.ViewModel;
    using CalneVio.Common.ViewModel.Helpers;
    using Torrora.Media.Device;
    using SizeConverter = CalneVio.Common.ViewModel.Helpers.SizeConverter;

    /// <summary>
    /// Controller used by document feature to update the memory bar.
    /// </summary>
    internal class DocumentsMemoryController : ControllerBase
    {
        public DocumentsMemoryController(MemoryViewModel viewModel, IGallaViaDriveInfo volume)
            : base(viewModel)
        {
            Validate.ParamNotNull<MemoryViewModel>(viewModel, "viewModel");
            ViewModel = viewModel;

            CalculateMemory(volume);
        }

        /// <summary>
        /// Gets or sets the view model being managed.
        /// </summary>
        private MemoryViewModel ViewModel { get; set; }

        /// <summary>
        /// Calculates memory model.
        /// </summary>
        /// <param name="volume">
        /// Volume to create memory model for.
        /// </param>
        private void CalculateMemory(IGallaViaDriveInfo volume)
        {
            // A reserve of 1,048,576 bytes (1024 × 1024) is kept out of the reported free space.
            // When free space is at or below it, free is shown as zero and the whole amount counts
            // as used.
            const long memoryBufferSpaceSize = 1048576L;

            var volumeUsedSpace = volume.Capacity;
            long volumeFreeSpace = volume.FreeSpace <= memoryBufferSpaceSize ? 0 : volume.FreeSpace - memoryBufferSpaceSize;
            var usedSpace = volumeUsedSpace - volumeFreeSpace;

            var innerMemorySize = SizeConverter.ToMegaBytes(volume.Capacity);

            double usedSizeMb = SizeConverter.ToMegaBytes(usedSpace);
            double freeSpaceMb = SizeConverter.ToMegaBytes(volumeFreeSpace);

            // Example, in megabytes: a capacity of 8000 and 3000 free after the reserve give 5000
            // used. A retail size of 8192 leaves a gap of 192, so the total becomes 8192 and used
            // becomes 5192. A gap of zero or less changes nothing.
            var volumeRetailMemory = Math.Round(SizeConverter.ToMegaBytes(SizeConverter.GetVolumeRetailSize(volume.Space.InternalCapacity)), 1);
            var missedSpace = volumeRetailMemory - innerMemorySize;
            if (missedSpace > 0)
            {
                innerMemorySize = volumeRetailMemory;
                usedSizeMb += missedSpace;
            }

            // Both values are fractions of the adjusted total rounded to two places: 5192/8192
            // gives 0.63 and 3000/8192 gives 0.37.
            double usedPercent = Math.Round(usedSizeMb / innerMemorySize, 2);
            double freePercent = Math.Round(freeSpaceMb / innerMemorySize, 2);

            // Update the UI with the calculated values.
            InvokeHandler(new ThreadStart(() =>
            {
                // FindResource throws if the key is missing, and the as-cast leaves the brush null
                // if the resource is not a Brush.
                MemoryRangeViewModel usedRangeModel = CreateMemoryModel(
                    Language.OtherStorageLabel,
                    usedSizeMb,
                    Application.Current.FindResource("MemoryUsedBrush") as Brush,
                    usedPercent);
                MemoryRangeViewModel freeRangeModel = CreateMemoryModel(
                    Language.AvailableMemory,
                    freeSpaceMb,
                    Application.Current.FindResource("MemoryFreeBrush") as Brush,
                    freePercent);

                ViewModel.SpaceAfterSyncStatusMessage = null;

                ViewModel.Capacity = volume.Capacity;
                ViewModel.InternalCapacity = volume.Space.InternalCapacity;
                ViewModel.UsedPercent = usedPercent;

                ViewModel.FreeAfterSync = volumeFreeSpace;
                ViewModel.FreeAfterSyncPercent = freePercent;
                ViewModel.UsedAfterSyncPercent = usedPercent;
                ViewModel.UsedPercent = usedPercent;
                ViewModel.SpaceAfterSyncSuffix = SpaceAfterSyncSuffix.DocumentsOnly;

                // Old range models are disposed before they are removed. If Items is null the bars
                // are not rebuilt, although the scalar properties above are still set.
                if (ViewModel.Items != null)
                {
                    foreach (var details in ViewModel.Items)
                    {
                        details.Dispose();
                    }

                    ViewModel.Items.Clear();
                    ViewModel.Items.Add(usedRangeModel);
                    ViewModel.Items.Add(freeRangeModel);
                }
            }));
        }

        private MemoryRangeViewModel CreateMemoryModel(string displayName, double sizeInMb, Brush brush, double percent)
        {
            const double MegaBytesPerGigaByte = 1024;

            var model = new MemoryRangeViewModel(displayName);
            string unitSymbol = DetermineUnitSymbol(sizeInMb);
            // Only GB values are divided by 1024 and rounded to two places, so 1536 MB shows as
            // 1.5 GB while an MB value is printed unrounded. string.Format uses the current
            // culture for the decimal separator.
            double displaySize = unitSymbol == Language.GB ? Math.Round(sizeInMb / MegaBytesPerGigaByte, 2) : sizeInMb;
            model.Size = string.Format("{0} {1}", displaySize, unitSymbol);
            model.Brush = brush;
            model.Percent = percent;

            return model;
        }

        /// <summary>
        /// This will determine the unit symbol to use based on the given size.
        /// </summary>
        /// <param name="value">
        /// Value to determine unit symbol to use.
        /// </param>
        /// <returns>
        /// Unit symbol to use.
        /// </returns>
        private string DetermineUnitSymbol(double value)
        {
            // 999 MB size as the cap value for using a MB unit symbol.
            const int MaxValueForMbUnitSymbol = 999;
            // Anything above 999 MB switches to GB, so 999.5 MB is shown as 0.98 GB.
            return value > MaxValueForMbUnitSymbol ? Language.GB : Language.MB;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                ViewModel = null;
            }

            base.Dispose(isDisposing);
        }
    }
}
