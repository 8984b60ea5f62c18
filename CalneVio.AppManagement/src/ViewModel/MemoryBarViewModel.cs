/*
 * Feeds a memory usage bar. The three-argument Update records capacity and current free space. The
 * one-argument Update splits capacity into space already used, space taken by pending application
 * changes, and space free after sync, then rebuilds the three ranges on the shared
 * MemoryViewModel. UpdateSyncSize recomputes only the after-sync split from a new sync size,
 * relying on Total and UsedSize stored by an earlier Update. An unusable capacity hides the whole
 * bar through ShowSelf.
 */
using System.Windows.Media;
using CalneVio.Common.ViewModel;
using CalneVio.AppManagement.Resources;
using CalneVio.Common.Converters;
using System.Windows;
using CalneVio.AppManagement.ViewModel.Helpers;

namespace CalneVio.AppManagement.ViewModel
{
    public class MemoryBarViewModel : ViewModelBase
    {
        public MemoryBarViewModel()
        {
            MemoryStatusViewModel = new MemoryViewModel();
        }

        public MemoryViewModel MemoryStatusViewModel { get; set; }
        public bool Overflow { get; set; }
        public double Total { get; set; }
        public double AvailbleSize { get; set; }
        public double UsedSize { get; set; }

        /// <summary>
        /// Set when the last three-argument Update got an unusable total. It drives ShowSelf.
        /// </summary>
        private bool _invalid;
        public Visibility ShowSelf
        {
            get
            {
                return _invalid ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public void Update(double total, double free, double freeAfterSync)
        {
            // A zero capacity, or more free space than capacity, cannot be drawn. The bar is
            // hidden and the earlier Total and UsedSize are left untouched.
            if (total == 0 || free > total)
            {
                _invalid = true;
                OnPropertyChanged("ShowSelf");
                return;
            }
            _invalid = false;

            Total = total;
            AvailbleSize = free;
            // For example, total 1000 and free 400 give UsedSize 600.
            UsedSize = total - free;
            Update(freeAfterSync);

            // Only AvailbleSize and ShowSelf raise change notifications; the other plain
            // properties are set without notification.
            OnPropertyChanged("AvailbleSize");
            OnPropertyChanged("ShowSelf");
        }

        /// <summary>
        /// freeAfterSync is the space left once pending changes are applied. Zero or below marks
        /// the bar as overflowing.
        /// </summary>
        public void Update(double freeAfterSync)
        {
            if (freeAfterSync <= 0)
            {
                Overflow = true;
            }
            else
            {
                Overflow = false;
            }

            // Values are converted with SizeHelper.ToMegaBytes before the shares are computed.
            double total = SizeHelper.ToMegaBytes((long)Total);
            double used = SizeHelper.ToMegaBytes((long)UsedSize);
            // Application space is whatever is gone beyond the existing use. With Total 1000,
            // UsedSize 600 and freeAfterSync 300, it covers 100 before conversion.
            double appUsed = SizeHelper.ToMegaBytes((long)(Total - freeAfterSync - UsedSize));
            double free = SizeHelper.ToMegaBytes((long)freeAfterSync);

            // Each share is a fraction of capacity rounded to two decimals. For example, used 600
            // of total 1000 gives 0.6.
            double usedPercent = System.Math.Round(used / total, 2);
            double appUsedPercent = System.Math.Round(appUsed / total, 2);
            double freePercent = System.Math.Round(free / total, 2);

            // Brushes come from application resources by key. A resource that is not a Brush
            // becomes null through the as cast.
            MemoryRangeViewModel memoryModelUsed = CreateMemoryModel(Language.Used, used, System.Windows.Application.Current.FindResource("MemoryUsedBrush") as Brush, usedPercent);
            MemoryRangeViewModel memoryModelApps = CreateMemoryModel(Language.ApplicationName, appUsed, System.Windows.Application.Current.FindResource("MemoryApplicationBrush") as Brush, appUsedPercent);
            // The free range is created without a display name.
            MemoryRangeViewModel memoryModelFree = CreateMemoryModel(null, free, System.Windows.Application.Current.FindResource("MemoryFreeBrush") as Brush, freePercent);

            MemoryStatusViewModel.AppStorage = true;
            MemoryStatusViewModel.ShowMemoryDivisionLines = true;
            MemoryStatusViewModel.SpaceAfterSyncSuffix = SpaceAfterSyncSuffix.FreeSapce;
            MemoryStatusViewModel.SpaceAfterSyncStatusMessage = null;
            MemoryStatusViewModel.MemoryOverflow = Overflow;
            MemoryStatusViewModel.Capacity = (long)Total;
            MemoryStatusViewModel.FreeAfterSync = (long)freeAfterSync;
            MemoryStatusViewModel.FreeAfterSyncPercent = freePercent;
            // Used after sync is the existing use plus application use.
            MemoryStatusViewModel.UsedAfterSyncPercent = usedPercent + appUsedPercent;
            MemoryStatusViewModel.UsedPercent = usedPercent;

            // Old ranges are disposed before the list is cleared, so each rebuild leaves exactly
            // the three new ranges. The list is not created here, so nothing is rebuilt while it
            // is null.
            if (MemoryStatusViewModel.Items != null)
            {
                foreach (RangeViewModel range in MemoryStatusViewModel.Items)
                    range.Dispose();
                MemoryStatusViewModel.Items.Clear();
                MemoryStatusViewModel.Items.Add(memoryModelUsed);
                MemoryStatusViewModel.Items.Add(memoryModelApps);
                MemoryStatusViewModel.Items.Add(memoryModelFree);
            }
        }

        /// <summary>
        /// Free after sync is capacity minus current use minus the sync size, for example 1000 -
        /// 600 - 150 = 250.
        /// </summary>
        public void UpdateSyncSize(double syncSize)
        {
            Update(Total - UsedSize - syncSize);
        }

        private string DetermineUnitSymbol(double value)
        {
            // Past 999 the symbol is GB; the caller rescales the number to match.
            return value > 999 ? "GB" : "MB";
        }

        private MemoryRangeViewModel CreateMemoryModel(string displayName, double sizeInMB, Brush brush, double percent)
        {
            MemoryRangeViewModel model = new MemoryRangeViewModel(displayName);
            // Sizes above 999 are divided by 1024 and labelled GB, so 2048 becomes "2 GB", while
            // 512 stays "512 MB". The number uses default double formatting in the current
            // culture.
            model.Size = string.Format("{0} {1}", sizeInMB > 999 ? sizeInMB / 1024 : sizeInMB, DetermineUnitSymbol(sizeInMB));
            model.Brush = brush;
            model.Percent = percent;
            return model;
        }
    }
}
