/*
 * Covers two detailed pages. The first is the impulse coin acceptor page, where channel, port and
 * slot pickers choose the configuration names a value is stored under. The second is the device
 * information page, which shows the fiscal data given to the simulated device by --fiscal and
 * saves fiscal options to the profile.
 */
using System.Linq;
using Xunit;

namespace SDF3Konfigurator.Tests
{
    public class PagesTests
    {
        [Fact]
        public void ImpulseValuesOfChannelPortAndSlotSavedUnderTheirNames()
        {
            var phone = new Phone();
            phone.OpenProfile();
            var before = phone.Config();
            // Picker entries count from one but names from zero: "Kanał 3" writes cdip2_, port C
            // writes cdip0p2_, "Slot 5" writes cd_bin4_, and "Kanał 2" on the binary port writes
            // cdip_bin1_.
            phone.Do("tap Konfiguracja wrzutników monet", "tap Konfiguruj",
                "pick pickpin Kanał 3", "type faceValue 555", "pick polarity Aktywne 1",
                "pick pickport C. Złącze P10/P7 - czasowy", "type pulseLen 33", "tap Zapisz",
                "pick pickport D. Złącze P10/P7 - binarny", "pick pickslot Slot 5", "type slotValue 77",
                "pick pickpin Kanał 2", "toggle active", "tap Zapisz");
            var after = phone.Config();
            Assert.Equal(("555", "1"), (after["cdip2_faceValue"], after["cdip2_PulsePolarity"]));
            Assert.Equal("33", after["cdip0p2_pulseLen"]);
            Assert.Equal(("77", "yes"), (after["cd_bin4_SlotValue"], after["cdip_bin1_PortActive"]));
            // Channel 1 (cdip0_) must be untouched, so saving one channel does not overwrite
            // another.
            Assert.All(before.Keys.Where(k => k.StartsWith("cdip0_")), k => Assert.Equal(before[k], after[k]));
        }

        [Fact]
        public void DeviceInfoFillsTaxLabels_FiscalSettingsSavedToProfile()
        {
            // The comma list gives the device's tax rates, then its unique number and fiscal
            // module date.
            var phone = new Phone("--fiscal", "2300,800,500,0,10000,10100,10100,ABC123,2024-01-02");
            phone.OpenProfile();
            phone.Device.Config[("OPCJE FISKALNE", "taxRateToFiscal")] = ""; // a device with no tax rate chosen
            // The receive copies the device's empty tax rate into the profile; saving the fiscal
            // form keeps it empty while storing the time server.
            phone.Do("tap Odbierz z SDF3", "tap Opcje fiskalne", "type timeServer1 ts0.example", "tap Zapisz");
            Assert.Equal(("", "ts0.example"), (phone.Config()["taxRateToFiscal"], phone.Config()["customTimeServer1"]));
            phone.Do("tap Informacje o urządzeniu");
            var screen = phone.Screen;
            // Rates are in hundredths of a percent: 2300 shows as 23.00% and 800 as 8.00%, while
            // 10000 and 10100 show as words instead of a percentage.
            foreach (var tax in new[] { "A: 23.00%", "B: 8.00%", "D: 0.00%", "E: Zwolniona", "F: Nieużywana" })
                Assert.Contains("Stawka " + tax, screen);
            Assert.Contains("Numer unikatowy: ABC123", screen);
            Assert.Contains("Data modułu fiskalnego: 2024-01-02", screen);

            phone.Do("type productName Myjnia", "type cashRegisterNumber 12", "pick taxRateToFiscal C",
                "type timeServer1 ts1.example", "tap Zapisz");
            Assert.True(phone.User.Saw("toast: Zapisano ustawienia!"));
            phone.Do("toggle vstPc2"); // a toggle saves at once
            var c = phone.Config();
            Assert.Equal(("Myjnia", "12", "C", "ts1.example", "no"),
                (c["productName"], c["cashRegisterNumber"], c["taxRateToFiscal"], c["customTimeServer1"], c["vst_pc2_enable"]));
        }
    }
}
