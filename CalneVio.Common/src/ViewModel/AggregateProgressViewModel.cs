/*
 * Combines several INotifyProgress sources into one progress view model. Sources join through
 * AddProgressNotifier, and each one's PropertyChanged events trigger recomputation. Estimated time
 * is their sum, percentage is a weighted average, and description, body, details and toast text
 * are copied from whichever source changed last. Every access to ProgressNotifiers takes a lock on
 * the set. The cancel command cancels each source and unsubscribes from it, leaving the source in
 * the set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Practices.ObjectBuilder2;
using Torrora.Common.Utilities;

namespace CalneVio.Common.ViewModel
{
    public class AggregateProgressViewModel : ProgressViewModel
    {
        protected HashSet<INotifyProgress> ProgressNotifiers;

        public AggregateProgressViewModel()
        {
            ProgressNotifiers = new HashSet<INotifyProgress>();

            CancelCommand = new CommandBase
            (
                obj =>
                {
                    lock (ProgressNotifiers)
                    {
                        // Unsubscribing here stops the aggregate from reacting to events the
                        // sources raise after being cancelled.
                        ProgressNotifiers.ForEach
                        (
                            t =>
                            {
                                t.Cancel(this);
                                t.PropertyChanged -= OnProgressPropertyChanged;
                            }
                        );
                    }
                }
            );

            CancelEnabled = true;
            ShowProgress = true;
        }

        public bool ShowProgress { get; set; }

        public void AddProgressNotifier(INotifyProgress progress)
        {
            if (progress == null) 
                return;

            lock (ProgressNotifiers)
            {
                // A source already in the set is ignored, so it is not subscribed twice.
                if (!ProgressNotifiers.Contains(progress))
                {
                    ProgressNotifiers.Add(progress);

                    progress.PropertyChanged += OnProgressPropertyChanged;
                    // CancelEnabled starts true and is ANDed with each added source, so one
                    // non-cancellable source disables cancel.
                    CancelEnabled &= progress.CanBeCancelled;
                    // No need to update progress percentage here, since the state of the progress item
                    // is within Unknown state, and has 0 weight.
                }
            }
        }

        public void RemoveProgressNotifier(INotifyProgress progress)
        {
            if (progress == null) 
                return;

            lock (ProgressNotifiers)
            {
                if (ProgressNotifiers.Contains(progress))
                {
                    ProgressNotifiers.Remove(progress);
                    progress.PropertyChanged -= OnProgressPropertyChanged;
                }
            }

            CheckCancelEnablement();
        }

        protected void OnProgressPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedArgs)
        {
            // Property names not listed here are ignored.
            switch (propertyChangedArgs.PropertyName)
            {
                case "EstimatedTimeToCompletion":
                    ComputeEstimatedTimeToCompletion();
                    break;
                case "ProgressPercentage":
                    ComputeProgressPercentage();
                    break;
                // The text of the source that raised the event replaces the aggregate's text, so
                // the last source to update wins.
                case "Description":
                    var updatedNotifier = sender as INotifyProgress;

                    if (updatedNotifier != null)
                        Description = updatedNotifier.Description;
                    break;
                case "DescriptionBody":
                    var detailedNotifier = sender as INotifyProgress;

                    if (detailedNotifier != null)
                        DescriptionBody = detailedNotifier.DescriptionBody;
                    break;
                case "Details":
                    var detailedMessageNotifier = sender as INotifyProgress;

                    if (detailedMessageNotifier != null)
                        Details = detailedMessageNotifier.Details;
                    break;
                case "CanBeCancelled":
                    CheckCancelEnablement();
                    break;
                case "ToastDescription":
                    var toastNotifier = sender as INotifyProgress;

                    if (toastNotifier != null)
                        ToastDescription = toastNotifier.ToastDescription;
                    break;
            }
        }

        protected void ComputeEstimatedTimeToCompletion()
        {
            lock (ProgressNotifiers)
            {
                // An empty set sums to zero.
                EstimatedTimeToCompletion = ProgressNotifiers.Sum(t => t.EstimatedTimeToCompletion);
            }
        }

        protected void ComputeProgressPercentage()
        {
            lock (ProgressNotifiers)
            {
                double weightsSum = 0;
                double weightedProgressSum = 0;

                foreach (var notifier in ProgressNotifiers)
                {
                    weightsSum += notifier.ProgressWeight;
                    weightedProgressSum += (notifier.ProgressWeight * notifier.ProgressPercentage);
                }

                // Example: weights 1 and 3 with percentages 100 and 20 give (100 + 60) / 4 = 40. A
                // total weight of zero gives 0 instead of dividing by zero.
                ProgressPercentage = (weightsSum == 0) ? 0 : (weightedProgressSum / weightsSum);
            }
        }

        protected void CheckCancelEnablement()
        {
            lock (ProgressNotifiers)
            {
                // ANDs each remaining source's CanBeCancelled into the current value, so this can
                // only turn the flag off.
                ProgressNotifiers.ForEach(t=> CancelEnabled &= t.CanBeCancelled);
            }
        }
    }
}
