namespace CalneVio.Media.ViewModel.Settings
{
    using System.Collections.Concurrent;
    using System.Windows;
    
    using Common.ViewModel;
}
