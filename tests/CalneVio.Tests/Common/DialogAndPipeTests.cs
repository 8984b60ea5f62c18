/*
 * Tests two parts of CalneVio.Common. First, a dialog raised through DialogMessageNotifier travels
 * over the event aggregator to a subscriber, and the result that subscriber sets is returned.
 * Second, WcfUriBuilder forms pipe addresses, and ChannelFactoryClient answers an address that no
 * service listens on.
 */
using System;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Events;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace CalneVio.Tests.Common
{
    public class DialogAndPipeTests
    {
        /// <summary>
        /// A minimal contract that gives ChannelFactoryClient a type to build a channel for.
        /// </summary>
        public interface IPing
        {
            void Ping();
        }

        [Fact]
        public void TheNotifiersDialogReachesTheHandlerAndTheChosenResultComesBack()
        {
            var container = new UnityContainer();
            var aggregator = new EventAggregator();
            container.RegisterInstance<IEventAggregator>(aggregator);
            // Subscribed as the dialog handler does: synchronous requests on the publisher's thread.
            aggregator.GetEvent<DialogEvent>().Subscribe(
                args => args.Result = args.DialogViewModel.Buttons[1].Result,
                ThreadOption.PublisherThread, false, args => !args.IsAsyncRequested);
            // The subscriber picks the second button, so the result must be that button's value,
            // replace, and not the first button's.
            var dialog = new DesktopDialogViewModel();
            dialog.Buttons.Add(new DialogButton("Keep", "keep"));
            dialog.Buttons.Add(new DialogButton("Replace", "replace"));

            // The returned object is whatever the subscriber wrote into Result.
            object result = new DialogMessageNotifier(container).RaiseDesktopDialog(dialog);

            Assert.Equal("replace", result);
        }

        [Fact]
        public void PipeAddressesAreKeyedByClassAndUserAndAMissingBindingGivesNoChannel()
        {
            Uri uri = WcfUriBuilder.GenerateUri("DesktopHelper");
            // The expected address is the fixed prefix and service name followed by the current
            // user name in lower case, so each user gets a different pipe.
            Assert.Equal("net.pipe://localhost/10.0/DesktopHelper/" + Environment.UserName.ToLowerInvariant(), uri.OriginalString);

            using (var client = new ChannelFactoryClient<IPing>("net.pipe://localhost/CalneVio.Tests"))
            {
                IPing channel;
                // No listener serves this address, so TryGetChannel must return false and leave
                // the out value null without throwing.
                Assert.False(client.TryGetChannel(out channel));
                Assert.Null(channel);
            }
        }
    }
}
