/*
 * Checks that changing the device-update e-mail notice to a second address keeps the notice on and
 * replaces the stored address, as read back from the subscriptionEmail attribute of device.xml.
 */
using System.IO;
using System.Xml.Linq;
using CalneVio.Services.Device.AppLoader;
using Xunit;

namespace CalneVio.Tests.DeviceImpl
{
    /// <summary>The device-update e-mail notice as the Shell sets it through DesktopServicesDevice's loader client.</summary>
    [Collection("NativeDevice")]
    public class LoaderSubscriptionTests
    {
        [Fact]
        public void KeepingTheNoticeWithANewAddress_KeepsItOnWithThatAddress()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                LoaderClient client = new LoaderClient(standIn.Device, StandInDevice.Validator, null, false);
                // Both calls turn the notice on; the second call with a new address must overwrite
                // the first, not add to it.
                client.UpdateSubscription(null, true, "old@example.com", false);
                client.UpdateSubscription(null, true, "new@example.com", false);

                Assert.True(client.CheckSubscription(null));
                Assert.Equal("new@example.com", (string)XElement.Load(Path.Combine(standIn.Root, "device.xml")).Attribute("subscriptionEmail"));
            }
        }
    }
}
