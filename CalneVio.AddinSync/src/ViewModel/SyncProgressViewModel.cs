/*
 * Progress state for the sync dialog. It keeps a value, a maximum and a fraction consistent with
 * each other. A cancel command, enabled by CancelEnabled, raises CancelEvent, and Finish raises
 * CompleteEvent, which ProgressDialog uses to close itself.
 */
namespace CalneVio.AddinSync.ViewModel
{
   using System.Diagnostics.CodeAnalysis;
   using System.Windows.Input;
   
   using CalneVio.AddinSync.Resources;
   using CalneVio.Common;
   using CalneVio.Common.ViewModel;
   
   public class SyncProgressViewModel : ViewModelBase, IProgressViewModel
   {
      public delegate void CancelEventHandler(object sender);
      public delegate void CompleteEventHandler(object sender);
      
      public event CancelEventHandler CancelEvent;
      public event CompleteEventHandler CompleteEvent;

      public SyncProgressViewModel()
      {
         // The command's can-execute reads CancelEnabled on each query. Clearing CancelEnabled
         // greys out the cancel button the next time the command is re-queried.
         _cancelCommand = new CommandBase(p => CancelEvent(this),
                                          p => CancelEnabled);
         // Reset writes the fields directly and raises no PropertyChanged, so calling it after
         // bindings exist does not refresh them by itself.
         Reset();
      }

      public void Reset()
      {
         _description = Language.ProgressDefaultMessage;
         _operation = "";
         _cancelEnabled = true;
         _progressValue = 0;
         _progressMaxValue = 100;
         _progressPercentage = 0.0;
      }
    
      public void Finish()
      {
         CompleteEvent(this);
      }

      public double ProgressPercentage
      {
         get
         {
            return _progressPercentage;
         }
         set
         {
            _progressPercentage = value;
            // The value is derived from the fraction. With a maximum of 100, 0.25 gives 25. A
            // negative fraction gives a value of 0, but the negative fraction itself is kept.
            _progressValue = _progressPercentage < 0.0 ? 0 : (int) (_progressPercentage * _progressMaxValue);
            OnPropertyChanged("ProgressPercentage");
            OnPropertyChanged("ProgressValue");
         }
      }

      public ICommand CancelCommand
      {
         get
         {
            return _cancelCommand;
         }
      }

      public bool CancelEnabled
      {
         get
         {
            return _cancelEnabled;
         }
         set
         {
            // Raises no change notification.
            _cancelEnabled = value;
         }
      }

      public string Description
      {
         get
         {
            return _description;
         }
         set
         {
            _description = value;
            OnPropertyChanged("Description");
         }
      }

      public string Operation
      {
         get
         {
            return _operation;
         }
         set
         {
            _operation = value;
            OnPropertyChanged("Operation");
         }
      }

      public int ProgressMaxValue
      {
         get
         {
            return _progressMaxValue;
         }
         set
         {
            // A negative maximum is stored as 0. The current value and fraction are not
            // recomputed.
            _progressMaxValue = value < 0 ? 0 : value;
            OnPropertyChanged("ProgressMaxValue");
         }
      }
      
      public int ProgressValue
      {
         get
         {
            return _progressValue;
         }
         set
         {
            // Clamps into 0..maximum and derives the fraction. With a maximum of 200, a value of
            // 50 gives 0.25, and 300 clamps to 200, giving 1.0. With a maximum of 0, every value
            // clamps to 0 and the fraction is 0.0. Only ProgressValue is announced, not
            // ProgressPercentage.
            _progressValue = value < 0 ? 0 : value > _progressMaxValue ? _progressMaxValue : value;
            _progressPercentage = _progressValue <= 0 ? 0.0 : (double)_progressValue / (_progressMaxValue > 0 ? _progressMaxValue : _progressValue);
            OnPropertyChanged("ProgressValue");
         }
      }

      public int TranscodeProgress
      {
         get
         {
            // Always 0 here.
            return 0;
         }
      }

      public int TranscodeTimeRemaining
      {
         get
         {
            return 0;
         }
      }

      private ICommand _cancelCommand;
      private string _description;
      private string _operation;
      private bool _cancelEnabled;
      private int _progressValue;
      private int _progressMaxValue;
      private double _progressPercentage;
   }
}
