/*
 * Turns memory reports from the shared memory registry into three ranges on a MemoryViewModel:
 * used, pending sync and free, each with a size label, a brush and a fraction of capacity. The
 * constructor subscribes to MemoryInformationChanged and MemoryIsUpdating, and Dispose
 * unsubscribes and drops the view model. When a service type is given, events whose sender is not
 * an instance of that type are ignored, and the same type picks the brush of the sync range.
 * MemoryIsUpdating shows an updating message that the next information update clears.
 */
using System;
using System.Windows.Media;
using Torrora.Common.Utilities;
using Torrora.Media.Sync;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Common.ViewModel.Helpers;
using Math = System.Math;

namespace CalneVio.Media.Controllers
{
    internal class MemoryController : ControllerBase
    {
        private readonly MemoryRegistry _memoryRegistry;
        /// <summary>
        /// Null accepts events from every sender and gives the sync range the music brush.
        /// </summary>
        private readonly Type _serviceToFilterBy;

        public MemoryController(MemoryViewModel viewModel, Type serviceToFilterBy)
            : base(viewModel)
        {
            Validate.ParamNotNull(viewModel, "viewModel");
            ViewModel = viewModel;
            _memoryRegistry = Api.MemoryRegistry;
            _serviceToFilterBy = serviceToFilterBy;
            // Subscription comes last because both handlers read ViewModel and _serviceToFilterBy,
            // which are assigned above.
            SubscribeToEvents();
        }

        private MemoryViewModel ViewModel { get; set; }

        private void OnMemoryInformationChanged(object sender, MemoryInformationEventArgs e)
        {
            var memInfo = e.MemoryInformation;
            // A report without memory information leaves the view model untouched.
            if (memInfo == null)
            {
                return;
            }

            if (_serviceToFilterBy != null)
            {
                if (!_serviceToFilterBy.IsInstanceOfType(sender)) {
                    return;
                }
            }

            double capacityMb = SizeConverter.ToMegaBytes(memInfo.Capacity);
            double usedSizeMb = SizeConverter.ToMegaBytes(memInfo.UsedSize);
            double syncSizeMb = SizeConverter.ToMegaBytes(memInfo.SyncSize);
            double freeSpaceMb = SizeConverter.ToMegaBytes(memInfo.FreeSize);

            // Rounding to have one decimal point
            double realCapacityMb = Math.Round(SizeConverter.ToMegaBytes(
                    SizeConverter.GetVolumeRetailSize(memInfo.InternalCapacity)), 1);

            // Space the device reports below the retail size of its internal capacity; for example
            // real 8000.0 MB and capacity 7456.3 MB give 543.7 MB, which is counted as used while
            // capacity becomes 8000.0. A zero or negative difference leaves both values unchanged.
            double unknownSizeMb = realCapacityMb - capacityMb;

            if (unknownSizeMb > 0)
            {
                capacityMb = realCapacityMb;
                usedSizeMb += unknownSizeMb;
            }

            // Fractions of capacity rounded to two decimals, for example 2000 / 8000 = 0.25; a
            // capacity of zero yields infinity or NaN here rather than an exception.
            double usedSpace = Math.Round(usedSizeMb / capacityMb, 2);
            double syncSpace = Math.Round(syncSizeMb / capacityMb, 2);
            double freeSpace = Math.Round(freeSpaceMb / capacityMb, 2);

            // When the selection fits, the sync share is taken as the remainder so that the three
            // shares add up to one; otherwise it keeps its own ratio.
            if (memInfo.SelectionFitsAvailableSpace)
            {
                syncSpace = RoundSpacePercentage(usedSpace, freeSpace);
            }

            InvokeHandler(() =>
                              {
                                  MemoryRangeViewModel usedModel =
                                      CreateMemoryModel(Language.OtherStorageLabel, usedSizeMb,
                                                        System.Windows.Application.Current.FindResource("MemoryUsedBrush") as Brush, usedSpace);

                                  MemoryRangeViewModel syncModel = CreateMemoryModel(string.Empty, syncSizeMb,
                                                                                     DetermineSyncBrush(), syncSpace);

                                  MemoryRangeViewModel freeSpaceModel =
                                      CreateMemoryModel(Language.AvailableMemory, freeSpaceMb,
                                                        System.Windows.Application.Current.FindResource("MemoryFreeBrush") as Brush, freeSpace);
                                  
                                  // Clears the message set by OnMemoryIsUpdating.
                                  ViewModel.SpaceAfterSyncStatusMessage = null; // Done updating

                                  ViewModel.MemoryOverflow = !memInfo.SelectionFitsAvailableSpace;
                                  // These are the raw reported values, not the MB figures and not
                                  // the raised capacity used for the fractions.
                                  ViewModel.Capacity = memInfo.Capacity;
                                  ViewModel.InternalCapacity = memInfo.InternalCapacity;
                                  ViewModel.FreeAfterSync = memInfo.FreeSize;
                                  ViewModel.FreeAfterSyncPercent = freeSpace;
                                  // In the fitting case this equals 1 minus the free share, since
                                  // the sync share is the remainder.
                                  ViewModel.UsedAfterSyncPercent = usedSpace + syncSpace;
                                  ViewModel.UsedPercent = usedSpace;
                                  ViewModel.ExceededSpace = memInfo.ExceededSpace;

                                  // With a null Items collection the ranges are built but never
                                  // shown; otherwise the old ranges are disposed before being
                                  // replaced, in the order used, sync, free.
                                  if (ViewModel.Items != null)
                                  {
                                      foreach (var item in ViewModel.Items)
                                      {
                                          item.Dispose();
                                      }
                                      ViewModel.Items.Clear();
                                      ViewModel.Items.Add(usedModel);
                                      ViewModel.Items.Add(syncModel);
                                      ViewModel.Items.Add(freeSpaceModel);
                                  }

                              });
        }

        /// <summary>
        /// Depending on the sync type, return the correct brush color for the range view model
        /// to be displayed as (Music, Photos, Video).
        /// </summary>
        private Brush DetermineSyncBrush()
        {
            // The filter type picks the sync colour; null and any type that matches none of the
            // checks below fall back to the music brush.
            if (_serviceToFilterBy == null)
            {
                return System.Windows.Application.Current.FindResource("MemoryMusicBrush") as Brush;
            }
            // IsAssignableFrom matches the service type itself or any base type or interface of
            // it, and the checks run in order, so a type shared by several services gets the music
            // brush.
            if (_serviceToFilterBy.IsAssignableFrom(typeof(MusicService)))
            {
                return System.Windows.Application.Current.FindResource("MemoryMusicBrush") as Brush;
            }
            if (_serviceToFilterBy.IsAssignableFrom(typeof(PictureSyncService)))
            {
                return System.Windows.Application.Current.FindResource("MemoryPictureBrush") as Brush;
            }
            if (_serviceToFilterBy.IsAssignableFrom(typeof(VideoSyncService)))
            {
                return System.Windows.Application.Current.FindResource("MemoryVideoBrush") as Brush;
            }
            return System.Windows.Application.Current.FindResource("MemoryMusicBrush") as Brush;
        }

        private MemoryRangeViewModel CreateMemoryModel(string displayName, double sizeInMb, Brush brush, double percent)
        {
            // For example 1536 MB is shown as 1.5 with the GB symbol, while 999 MB or less is
            // printed unrounded with the MB symbol.
            MemoryRangeViewModel memoryModel = new MemoryRangeViewModel(displayName);
            // Above 999 MB the size is shown in GB, to two decimal places.
            memoryModel.Size = string.Format("{0} {1}", sizeInMb > 999 ? Math.Round(sizeInMb / 1024, 2) : sizeInMb, DetermineUnitSymbol(sizeInMb));
            memoryModel.Brush = brush;
            memoryModel.Percent = percent;
            
            return memoryModel;
        }

        /// <summary>
        /// Determine whether to use 'MB' or 'GB' for any given value MB size.
        /// </summary>
        /// <param name="value">MB size.</param>
        /// <returns>The measurement symbol.</returns>
        private string DetermineUnitSymbol(double value)
        {
            // Values over 999 get the GB symbol; CreateMemoryModel rescales the number to match.
            return (value > 999) ? Language.___GB : Language.___MB;
        }

        /// <summary>
        /// A rounding algorithm that ensures space percentages stay within bounds.
        /// </summary>
        private double RoundSpacePercentage(double usedSpace, double freeSpace)
        {
            // The remainder after the used and free shares, for example 1 - 0.25 - 0.60 = 0.15,
            // clamped to 0 when rounded shares add up to more than one.
            double space = 1 - usedSpace - freeSpace;
            if (space < 0)
            {
                space = 0;
            }
            else if (space > 1)
            {
                space = 1;
            }
            
            // Rounded again because the subtraction can leave binary noise, such as
            // 0.15000000000000002 for the example above.
            return Math.Round(space, 2);
        }
        
        private void SubscribeToEvents()
        {
            _memoryRegistry.MemoryInformationChanged += OnMemoryInformationChanged;
            _memoryRegistry.MemoryIsUpdating += OnMemoryIsUpdating;
        }

        private void OnMemoryIsUpdating(object sender, EventArgs e)
        {
            // Same sender filter as OnMemoryInformationChanged, so only the matching service's
            // updates show the message.
            if (_serviceToFilterBy != null)
            {
                if (!_serviceToFilterBy.IsInstanceOfType(sender))
                {
                    return;
                }
            }

            InvokeHandler(() => {
                ViewModel.SpaceAfterSyncStatusMessage = Language.___Updating;
            });
        }

        private void UnsubscribeFromEvents()
        {
            _memoryRegistry.MemoryInformationChanged -= OnMemoryInformationChanged;
            _memoryRegistry.MemoryIsUpdating -= OnMemoryIsUpdating;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Removing the handlers stops the registry from calling into this controller after
                // disposal, when ViewModel is null.
                UnsubscribeFromEvents();

                ViewModel = null;
            }

            base.Dispose(isDisposing);
        }
    }
}
