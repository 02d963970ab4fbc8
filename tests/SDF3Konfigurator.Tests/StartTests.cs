/*
 * Two xUnit tests drive a Phone object with text commands and then check its screen, profiles,
 * config and connection state, first after a plain start and then with devices passed as
 * arguments.
 */
using System.Linq;
using Xunit;

namespace SDF3Konfigurator.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsDevicesAndCreatesDefaultProfileWithFullConfiguration()
        {
            var phone = new Phone();
            Assert.Contains("== Urządzenia Bluetooth ==", phone.Screen);
            Assert.Contains("SDF3-0001", phone.Screen);
            Assert.Equal("Podstawowy", phone.Profiles().Single().name);
            // The default profile must hold one entry for each item that the config store reports.
            Assert.Equal(new Services.ConfigDataStore().getCfgItemsCount(), phone.Config().Count);
            Assert.Equal("192.168.1.10", phone.Config()["address"]);
        }

        [Fact]
        public void ChoosingADeviceConnectsAndOpensProfiles_OutOfReachGivesToast()
        {
            // Each device argument is a name and an address, and SDF3-0002 adds a third "away"
            // field.
            var phone = new Phone("--device", "SDF3-0001,00:80:E1:00:00:01", "--device", "SDF3-0002,00:80:E1:00:00:02,away");
            phone.Do("tap SDF3-0002");
            Assert.True(phone.User.Saw("toast: Problem z połączeniem"));
            Assert.Contains("== Urządzenia Bluetooth ==", phone.Screen);

            // A failed tap on the first device must not block a later connection to another one.
            phone.Do("tap SDF3-0001");
            Assert.True(phone.Device.Linked);
            Assert.Contains("== Profile ==", phone.Screen);
        }
    }
}
