/*
 * A progress window bound to a SyncProgressViewModel. While work is unfinished, any attempt to
 * close it is cancelled and turned into the view model's cancel command. Only after the view model
 * raises CompleteEvent does the window really close.
 */
namespace CalneVio.AddinSync.View
{
   using System.Threading;
   using System.Windows;
   using System.Windows.Threading;

   using CalneVio.AddinSync.ViewModel;

   public partial class ProgressDialog : Window
   {
      public SyncProgressViewModel ProgressViewModel { get; set; }
  
      public ProgressDialog(SyncProgressViewModel progressViewModel)
      {
         _finished = false;
         InitializeComponent();
         ProgressViewModel = progressViewModel;
         ProgressViewModel.CompleteEvent += new SyncProgressViewModel.CompleteEventHandler(Finish);
         this.DataContext = ProgressViewModel;
      }

      protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
      {
         if (!_finished)
         {
            base.OnClosing(e);
            // Keeps the window open; the close only happens later through Finish once the
            // operation reports completion.
            e.Cancel = true;
            ProgressViewModel.CancelCommand.Execute(ProgressViewModel);
         }
      }

      public void Finish(object sender)
      {
         _finished = true;
         // Background priority lets pending higher-priority dispatcher work run first. Because
         // _finished is already true, OnClosing lets this close through.
         Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                new SendOrPostCallback((d) => { Close(); }), null);
      }

      private bool _finished;
   }
}
