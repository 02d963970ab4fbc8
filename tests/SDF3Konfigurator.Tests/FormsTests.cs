/*
 * Checks each form of the simplified configuration separately. Open builds a fresh Phone, passing
 * host arguments such as scanned Wi-Fi networks, then opens the default profile and taps the form.
 * Values reads the saved rows back from the database, joined by spaces in the order asked. The
 * assertions compare these stored strings, showing which configuration name each control writes
 * and how values are normalised: leading zeros are dropped from IP addresses but kept in PINs, and
 * switches are stored as yes/no. On the coin pages devices are picked by index, and the values of
 * each pin are kept per device.
 */
using System.Linq;
using Xunit;

namespace SDF3Konfigurator.Tests
{
    // The configuration forms of "Uproszczona konfiguracja", each run from its start as a technician would.
    public class FormsTests
    {
        static Phone Open(string form, params string[] args)
        {
            var p = new Phone(args);
            p.OpenProfile();
            p.Do("tap " + form);
            return p;
        }

        /// <summary>
        /// A name missing from the profile throws KeyNotFoundException, which fails the test on
        /// that key.
        /// </summary>
        static string Values(Phone p, params string[] names)
        {
            var c = p.Config();
            return string.Join(" ", names.Select(n => c[n]));
        }

        [Fact]
        public void CommunicationFormSaved_ProxyOnlyBehindItsPassword()
        {
            var p = Open("Konfiguracja komunikacji");
            // Picking entry 2 of internet_iface stores "ppp0"; each toggle flips the loaded value,
            // so network_monitor and mqtt end as "no" and ping as "yes".
            p.Do("pick internet_iface 2", "toggle network_monitor", "type refresh_time 30", "toggle ping_enable",
                "type ping_address 8.8.8.8", "tap Zaawansowane opcje", "toggle mqtt_enable", "tap Zapisz");
            Assert.Equal("ppp0 no 30 yes 8.8.8.8 no", Values(p, "internet_iface", "network_monitor", "refresh_time", "ping", "ping_address", "mqtt_enabled"));

            // The two queued answers go to the two password prompts, a wrong password then a
            // cancel (null); neither turns the proxy on.
            p.User.Will("zle", null);
            p.Do("toggle proxy_active", "toggle proxy_active");
            Assert.True(p.User.Saw("toast: Niepoprawne hasło"));
            Assert.Contains("switch proxy_active: off", p.Screen);
            Assert.Equal("no", p.Config()["proxy_active"]);

            p.User.Will("<PROXY_PASSWORD>");
            // After the right password the switch is saved at once; reopening the form shows the
            // advanced options collapsed, so the proxy switch is absent until they are expanded.
            p.Do("toggle proxy_active", "back", "tap Konfiguracja komunikacji");
            Assert.DoesNotContain("proxy_active", p.Screen);
            p.Do("tap Zaawansowane opcje");
            Assert.Contains("switch proxy_active: on", p.Screen);
            Assert.Contains("internet_iface: \"Modem wewnętrzny - ppp0\"", p.Screen);
            Assert.Equal("yes", p.Config()["proxy_active"]);
            Assert.Equal(3, p.User.Seen.Count(s => s.StartsWith("prompt: Hasło"))); // none when the form loads an active proxy
        }

        [Fact]
        public void EthernetValuesSavedByTheSwitchAtOnce_LeadingZerosDropped()
        {
            var p = Open("Konfiguracja sieci ETH");
            p.Do("type address 192.168.001.090", "type netmask 255.255.000.000", "type gateway 10.0.0.1", "type firstDNS 9.9.9.9",
                "type secondDNS 8.8.4.4", "type thirdDNS 1.0.0.1", "toggle activeDHCP", "toggle active");
            Assert.Equal("eth0 no 192.168.1.90 255.255.0.0 10.0.0.1 9.9.9.9 8.8.4.4 1.0.0.1 no",
                Values(p, "iface", "dhcp", "address", "netmask", "gateway", "dns1", "dns2", "dns3", "active"));
            // Reopening the form reloads the saved, normalised values.
            p.Do("back", "tap Konfiguracja sieci ETH");
            Assert.Contains("entry address: \"192.168.1.90\"", p.Screen);
            Assert.Contains("switch activeDHCP: off", p.Screen);
        }

        [Fact]
        public void WlanScanFillsSsid_SavedWithHex_EyeShowsPassword()
        {
            // Each --wifi argument is a scanned network as name and frequency; 2437 is listed as
            // 2,4GHz and 5180 as 5GHz.
            var p = Open("Konfiguracja sieci WLAN", "--wifi", "Myjnia,2437", "--wifi", "Biuro,5180");
            // Queued answers: "Tak" to the start confirmation, then the Myjnia entry from the
            // network list; only the name before the tabs reaches the ssid field.
            p.User.Will("Tak", "Myjnia\t\t- 2,4GHz");
            p.Do("tap Skanuj", "tap Skanuj", "type password zażółć1", "toggle ssidHidden");
            Assert.True(p.User.Saw("alert: Uruchomić?"));
            Assert.True(p.User.Saw("Myjnia\t\t- 2,4GHz Biuro\t\t- 5GHz"));
            Assert.Contains("entry ssid: \"Myjnia\"", p.Screen);
            // The password is masked with one asterisk per character, seven for "zażółć1".
            Assert.Contains("password: \"*******\" (password)", p.Screen);
            p.Do("tap ic_eye_hide");
            // Carriage returns are stripped so the match can require the line to end right after
            // the value, with no "(password)" marker.
            Assert.Contains("password: \"zażółć1\"\n", p.Screen.Replace("\r", ""));
            p.Do("tap ic_eye", "tap Zapisz");
            Assert.Contains("password: \"*******\" (password)", p.Screen);
            // Besides the plain text, the ssid and password are also stored as upper-case hex.
            Assert.Equal("Myjnia zażółć1 yes 4D796A6E6961 7A61C5BCC3B3C582C48731", Values(p, "wssid", "wpass", "whidden", "wssid_hex", "wpass_hex"));
        }

        [Fact]
        public void ModemValuesSavedAndLoaded_NumbersKeepTheirLeadingZeros()
        {
            var p = Open("Konfiguracja Modemu");
            // pinsim is stored as text, so "0000" keeps its zeros.
            p.Do("type user jan", "type password tajne", "type pinsim 0000", "type phone *99***1#", "type apn net.pl", "toggle active3g", "tap Zapisz");
            Assert.Equal("jan tajne 0000 *99***1# net.pl yes", Values(p, "gpppuser", "gppppassword", "gsimpin", "gdialupnumber", "gapn", "gactive"));
            p.Do("back", "tap Konfiguracja Modemu");
            Assert.Contains("entry pinsim: \"0000\"", p.Screen);
            Assert.Contains("switch active3g: on", p.Screen);
        }

        [Fact]
        public void CoinDetectorSaved_ButtonsOpenTheirPages()
        {
            var p = Open("Konfiguracja wrzutników monet");
            // The timeout is saved by Zapisz, and the three switches after it save as they toggle:
            // the two that start on end as "no", the RS232 one as "yes".
            p.Do("type timeout 45", "tap Zapisz", "toggle cdactive", "toggle impactive", "toggle aquarama_rs232_active");
            Assert.Equal("no 45 no yes", Values(p, "cd_active", "cd_coinTimeout", "cdi_active", "Aquarama_RS232_Active"));
            // Each button's page title is "== Ustawienia " plus the given word; back returns to
            // the form before the next button.
            foreach (var (button, title) in new[] { ("Konfiguruj", "impulsów"), ("ccTalk", "CcTalk"), ("MDB", "MDB") })
            {
                p.Do("tap " + button);
                Assert.StartsWith("== Ustawienia " + title + " ==", p.Screen);
                p.Do("back");
            }
        }

        [Fact]
        public void CcTalkPinSavedToItsItem_AllPinsOff_EqualIdentifiersWarned()
        {
            var p = Open("Konfiguracja wrzutników monet");
            // Choosing ccTalk device 1 loads its stored identifier, 21.
            p.Do("tap ccTalk", "pick pickcctalk 1");
            Assert.Contains("entry cctalkid: \"21\"", p.Screen);
            // Face value and the card switch are written to pin 5 of device 1; switching to device
            // 2 and back shows they were kept. "Wyłącz" on device 2 turns all 16 of its pins off
            // and leaves device 1 alone.
            p.Do("pick pickpin 5", "type facevalue 500", "toggle cardactive", "pick pickcctalk 2", "tap Wyłącz", "pick pickcctalk 1");
            Assert.Contains("entry facevalue: \"500\"", p.Screen);
            var c = p.Config();
            Assert.Equal("500 yes", Values(p, "cdccT1_5_FaceValue", "cdccT1_5_CoinType"));
            Assert.All(Enumerable.Range(0, 16), i => { Assert.Equal("no", c[$"cdccT2_{i}_Active"]); Assert.Equal("yes", c[$"cdccT1_{i}_Active"]); });
            // No warning yet; it appears only once the identifier is changed below, and the
            // changed identifier is saved despite it.
            Assert.False(p.User.Saw("Identyfikatory"));
            p.Do("type cctalkid 22", "tap Zapisz");
            Assert.True(p.User.Saw("toast: Błąd! Identyfikatory aktywnych MDB muszą być różne!"));
            Assert.Equal("22", p.Config()["cdccT1_DeviceID"]);
        }

        [Fact]
        public void MdbIdentifierSwitchesFormat_PinSavedAndShownWithState_EqualIdentifiersWarned()
        {
            var p = Open("Konfiguracja wrzutników monet");
            // Before an identifier is chosen, only the 32-bit format switch shows, not the pin or
            // face value controls.
            p.Do("tap MDB", "pick pickmdb 1");
            Assert.Contains("switch monetaryFormat32bit: off", p.Screen);
            Assert.DoesNotContain("pickpin", p.Screen);
            Assert.DoesNotContain("facevalue", p.Screen);
            // Picking identifier entry 0 stores mdb1_DeviceID "1"; the format switch then
            // disappears and the pin controls appear.
            p.Do("toggle monetaryFormat32bit", "pick pickidentyficator 0", "pick pickpin 4", "type facevalue 500", "toggle pinactive", "tap Zapisz");
            Assert.DoesNotContain("monetaryFormat32bit", p.Screen);
            // Each pin picker entry carries that pin's state, so pin 4 reads "Nieaktywny" once
            // pinactive has been toggled off.
            Assert.Contains("picker pickpin: \"PIN 4 - Nieaktywny\" choices: PIN 0 - Aktywny", p.Screen);
            Assert.Equal("1 yes 500 no", Values(p, "mdb1_DeviceID", "mdb1_MonetaryFormat32Bit", "cdMdb1_4_FaceValue", "cdMdb1_4_Active"));
            Assert.True(p.User.Saw("toast: Błąd! Identyfikatory aktywnych MDB muszą być różne!"));

            // Another pin, then another device: each loads its own values and keeps them.
            p.Do("toggle cardactive", "pick pickpin 5", "pick pickmdb 2");
            // Pin 5's face value 200 and device 2's "no" come from values already stored in the
            // profile, not from the entries made above.
            Assert.Equal("yes 200 no", Values(p, "cdMdb1_4_CoinType", "cdMdb1_5_FaceValue", "mdb2_MonetaryFormat32Bit"));
        }

        [Fact]
        public void SerialNumberPageSavesAndCloses()
        {
            var p = new Phone();
            // The serial number page opens without a profile; Anuluj after saving closes it back
            // to the Bluetooth device list.
            p.Do("open SerialNumConfigPage");
            Assert.StartsWith("== Ustawienia Numeru Seryjnego ==", p.Screen);
            p.Do("tap Zapisz", "tap Anuluj");
            Assert.True(p.User.Saw("toast: Zapisano ustawienia!"));
            Assert.StartsWith("== Urządzenia Bluetooth ==", p.Screen);
        }
    }
}
