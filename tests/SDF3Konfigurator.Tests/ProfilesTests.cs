/*
 * Covers the profile list and the device page around it. Adding a profile starts with a default
 * name and today's date, and the new profile gets a full configuration. Deleting waits for
 * confirmation, and an existing profile can be opened. Identifying a device reconnects a dropped
 * link and reports when the device is out of reach, and pressing back on a main page shows a
 * warning.
 */
using System;
using Xunit;

namespace SDF3Konfigurator.Tests
{
    public class ProfilesTests
    {
        [Fact]
        public void ProfilesAreAddedWithFullConfigurationDeletedOnConfirmationAndOpened()
        {
            var phone = new Phone();
            phone.User.Will((string)null); // back from the import list first: its tag prompt cancelled
            phone.Do("tap SDF3-0001", "tap Importuj", "up", "tap Dodaj");
            Assert.Contains("== Dodaj nowy profil ==", phone.Screen);
            Assert.Contains("entry profileName: \"Profil\"", phone.Screen);
            // The add page shows the date in yyyy:MM:dd form.
            Assert.Contains(DateTime.Now.ToString("yyyy:MM:dd"), phone.Screen);
            phone.Do("type profileName Myjnia", "tap Zapisz");
            Assert.Contains("- Myjnia |", phone.Screen);
            // A new profile gets one row for each configuration item the data store knows.
            Assert.Equal(new Services.ConfigDataStore().getCfgItemsCount(), phone.Config("Myjnia").Count);

            // Cancel adds nothing: only Podstawowy and Myjnia remain.
            phone.Do("tap Dodaj", "tap Anuluj");
            Assert.Equal(2, phone.Profiles().Count);
            phone.User.Will("Nie");
            // "Myjnia/Usuń" taps the delete button in Myjnia's row; answering "Nie" keeps the
            // profile.
            phone.Do("tap Myjnia/Usuń");
            Assert.Equal(2, phone.Profiles().Count);
            phone.User.Will("Tak");
            phone.Do("tap Myjnia/Usuń");
            Assert.True(phone.User.Saw("alert: Usunąć?"));
            Assert.Single(phone.Profiles());
            Assert.DoesNotContain("Myjnia", phone.Screen);

            phone.Do("tap Podstawowy");
            Assert.Contains("== Konfiguracja: Podstawowy ==", phone.Screen);
        }

        [Fact]
        public void IdentifyReachesTheDeviceReconnectingFirst_NoDeviceGivesToast()
        {
            var phone = new Phone();
            phone.Do("tap SDF3-0001");
            phone.Host.Bluetooth.Disconnect();
            // With the link dropped, identify reconnects first and the device shows its display
            // message.
            Assert.Contains("SDF3-0001: wyświetlacz", phone.Do("tap Identyfikuj urządzenie"));
            Assert.True(phone.User.Saw("toast: Informacja wyświetla się na urządzeniu"));

            phone.Host.Bluetooth.Disconnect();
            // With the link down and the device out of reach, nothing reaches the device and a
            // toast reports the missing connection.
            phone.Device.InReach = false;
            Assert.DoesNotContain("wyświetlacz", phone.Do("tap Identyfikuj urządzenie"));
            Assert.True(phone.User.Saw("toast: Brak połączenia Bluetooth"));
        }

        [Fact]
        public void BackOnAMainPageWarnsBeforeClosing()
        {
            var phone = new Phone();
            // The first back on a main page only warns, and the page stays open.
            phone.Do("back");
            Assert.True(phone.User.Saw("toast: Wciśnij jeszcze raz by zamknąć aplikację"));
            Assert.Contains("== Urządzenia Bluetooth ==", phone.Screen);
        }
    }
}
