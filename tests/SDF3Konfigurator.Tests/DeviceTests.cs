/*
 * Drives the app end to end against a simulated SDF3 device. Each test builds a fresh Phone, runs
 * host commands through Do and reads the rendered page through Screen. It then checks two things:
 * the profile rows in the local database (Phone.Config, keyed by name) and the device's own value
 * table (Device.Config, keyed by section and name). The first test covers the
 * simplified-configuration path: choosing a profile, visiting each form, sending, receiving into a
 * second profile, a partial receive, a restart and a send whose link drops. The other two cover
 * the coin-log diagnostic mode and the generic configuration list page.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SDF3Konfigurator.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void SimpleConfigurationSendsReadsAndRestarts()
        {
            var phone = new Phone();
            // With no profile chosen the simplified configuration does not open; the app alerts
            // and lands on the profile list instead.
            phone.Do("tap SDF3-0001", "menu", "tap Uproszczona konfiguracja", "back");
            Assert.True(phone.User.Saw("alert: Wybierz profil"));
            Assert.Contains("== Profile ==", phone.Screen);

            phone.Do("tap Podstawowy");
            // Each pair is a section button and the page title it must open; "up" returns to the
            // section list before the next tap.
            foreach (var (section, title) in new[] { ("Konfiguracja komunikacji", "Ustawienia Komunikacji"), ("Konfiguracja sieci ETH", "Ustawienia Ethernetu"),
                ("Konfiguracja sieci WLAN", "Ustawienia WLAN"), ("Konfiguracja Modemu", "Ustawienia Modemu"), ("Konfiguracja wrzutników monet", "Ustawienia wykrywacza monet"),
                ("Opcje fiskalne", "Opcje fiskalne"), ("Logi wrzutnika", "Logi wrzutnika") })
            {
                phone.Do("tap " + section);
                Assert.Contains("== " + title + " ==", phone.Screen);
                phone.Do("up");
            }

            // The profile is read before sending, so the device's table can be compared with
            // exactly what was sent.
            var profile = phone.Config();
            phone.Do("tap Wyślij do SDF3");
            Assert.True(phone.User.Saw("alert: Sukces"));
            Assert.Equal(profile.Count, phone.Device.Config.Count);
            // The device keys by (section, name) while the profile keys by name alone, so each
            // device value is looked up by its name only.
            Assert.All(phone.Device.Config, c => Assert.Equal(profile[c.Key.Name], c.Value));
            Assert.Equal("192.168.1.10", phone.Device.Config[("ETHERNET", "address")]);

            // Only the device changes, so the received address shows that a receive writes into
            // the open profile ("Drugi") and leaves "Podstawowy" as it was.
            phone.Device.Config[("ETHERNET", "address")] = "10.1.2.3";
            phone.Do("tap Profile ustawień", "tap Dodaj", "type profileName Drugi", "tap Zapisz", "tap Drugi", "tap Odbierz z SDF3");
            Assert.True(phone.User.Saw("alert: Informacja | Zakończono odczyt powodzeniem"));
            Assert.Equal("10.1.2.3", phone.Config("Drugi")["address"]);
            Assert.Equal("192.168.1.10", phone.Config()["address"]);

            // Leaves the device holding only its first three values as enumerated, so a receive
            // gets 3 packets out of profile.Count and asks for a retry.
            foreach (var key in phone.Device.Config.Keys.Skip(3).ToList()) phone.Device.Config.Remove(key);
            phone.Do("tap Odbierz z SDF3");
            Assert.True(phone.User.Saw("Pobrano: 3 pakietów z " + profile.Count + ". Ponów odczyt!"));

            Assert.Contains("SDF3-0001: restart", phone.Do("tap Restart Urządzenia"));
            Assert.True(phone.Device.Linked);

            // The link drops once the device has every value: no answer to APPLY is an error, not a wait forever.
            phone.Device.Config.Clear();
            // The 60 second limit keeps the task from spinning forever if the values never all
            // arrive; drop.Wait makes sure the disconnect has happened before the alert is
            // checked.
            var drop = Task.Run(() => { SpinWait.SpinUntil(() => phone.Device.Config.Count == profile.Count, 60000); phone.Host.Bluetooth.Disconnect(); });
            phone.Do("tap Wyślij do SDF3");
            drop.Wait();
            Assert.True(phone.User.Saw("alert: Błąd | Błąd wysyłania konfiguracji."));
        }

        [Fact]
        public void DiagnosticModeListsAndCountsTheDevicesLog()
        {
            var phone = new Phone();
            phone.OpenProfile();
            phone.Do("tap Logi wrzutnika", "tap Uruchom tryb diagnostyczny");
            Assert.True(phone.Device.Logging);
            Assert.Contains("[Zamknij tryb logowania]", phone.Screen);
            // Two coins on channels 1 and 3, then a wait so both log entries reach the page; the
            // count label must then read 2.
            phone.Do("coin 1", "coin 3", "wait 2.5");
            var screen = phone.Screen;
            Assert.Contains("Moneta na kanale 1", screen);
            Assert.Contains("Moneta na kanale 3", screen);
            Assert.Contains("label logCount: 2", screen);
            phone.Do("tap enterOrExitLogMode");
            Assert.False(phone.Device.Logging);
        }

        [Fact]
        public void ConfigPageListsGroupsAndSavesAnEditedItem()
        {
            var phone = new Phone();
            phone.OpenProfile();
            // "open" goes straight to the named page without tapping through the menus.
            phone.Do("open ConfigPage");
            var screen = phone.Screen;
            Assert.Contains("# ETHERNET", screen);
            Assert.Contains("- Adres sieci | 192.168.1.10", screen);
            Assert.Contains("[Wyślij]", screen);

            // Tapping an item opens its editor; btnSaveConfItem writes the new value into the open
            // profile.
            phone.Do("tap Adres sieci", "type valueText 10.0.0.5", "tap btnSaveConfItem");
            Assert.True(phone.User.Saw("alert: Sukces"));
            Assert.Equal("10.0.0.5", phone.Config()["address"]);

            // Yes/no items are edited with a picker instead of free text.
            phone.Do("tap DHCP");
            Assert.Contains("picker valuePicker: \"yes\"", phone.Screen);
            phone.Do("pick valuePicker no", "tap btnSaveConfItem");
            Assert.Equal("no", phone.Config()["dhcp"]);

            phone.Do("tap Sposób płatności");
            phone.Do("pick paymentPicker gotówka", "tap btnSaveConfItem");
            Assert.Equal("gotówka", phone.Config()["cdip0_coinType"]);

            // Once the link is lost the page shows a waiting message and hides the send button.
            phone.Host.Bluetooth.Disconnect();
            phone.Do("open ConfigPage");
            Assert.Contains("Oczekiwanie na połączenie", phone.Screen);
            Assert.DoesNotContain("[Wyślij]", phone.Screen);
        }
    }
}
