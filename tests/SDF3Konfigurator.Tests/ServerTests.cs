/*
 * Tests exporting profiles to the server, importing them back, and the update check; the server
 * side keeps its files in the Phone's data folder. OnServer reads the stored profiles.json, and
 * the update check reads the upd_storage folder. An export carries the profile's configuration as
 * framed SET packets encrypted with the given password. Sets parses those frames with a receiving
 * ClassSDF3ConfProt so they can be compared with the local profile. SetAddress writes straight to
 * the database, so each exported copy carries its own address that later shows which copy was
 * imported.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SDF3Konfigurator.Models;
using Xunit;

namespace SDF3Konfigurator.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Updates the address row of every profile, not only the open one.
        /// </summary>
        static void SetAddress(string value) =>
            Globals.dbConnection.ExecuteAsync("UPDATE ConfigItem SET value1 = ? WHERE name = 'address'", value).Wait();

        static void Export(Phone phone, string name, string password, string tag) =>
            phone.Do("tap Eksportuj", "type profileName " + name, "type password " + password, "type tag_entry " + tag, "tap Eksport");

        static List<Profile> OnServer(Phone phone)
        {
            var f = Path.Combine(phone.Data, "profiles.json");
            // No file yet means nothing has been uploaded.
            return File.Exists(f) ? JsonConvert.DeserializeObject<List<Profile>>(File.ReadAllText(f)) : new List<Profile>();
        }

        // The SET packets of an exported configuration, name → value.
        static Dictionary<string, string> Sets(byte[] framed)
        {
            var sets = new Dictionary<string, string>();
            new ClassSDF3ConfProt(d => d.Length, p =>
            {
                // Packet bytes are decoded as code page 1250 and split on 0x1C; for SET the name
                // is field 2 and the value field 3, and a repeated name keeps its last value.
                var f = Encoding.GetEncoding(1250).GetString(p).Split('\u001C');
                if (f[0] == "SET") sets[f[2]] = f[3];
                return true;
            }, c => 0).onData(framed, framed.Length);
            return sets;
        }

        [Fact]
        public void ExportUploadsTheProfilesConfigurationEncrypted_ShortTagRefused()
        {
            var phone = new Phone();
            phone.Do("tap " + phone.Device.Name);
            SetAddress("10.9.8.7");
            Export(phone, "Myjnia", "tajne", "ab");
            // A two-letter tag is refused before anything is uploaded.
            Assert.True(phone.User.Saw("Minimalna nazwa tagu to 3 znaki."));
            Assert.Empty(OnServer(phone));

            // The name and password typed earlier stay in the form, so only the tag and
            // description are entered again.
            phone.Do("type tag_entry abc", "type description Opis", "tap Eksport");
            Assert.True(phone.User.Saw("toast: Profil został wyeskportowany."));
            var p = OnServer(phone).Single();
            Assert.Equal(("Myjnia", "Opis", "abc", true), (p.name, p.description, p.tag, p.isEncrypted));
            // Decrypting with the export password gives frames whose SET values equal the
            // profile's whole configuration.
            Assert.Equal(phone.Config(), Sets(AesHelper.DecryptConfig(p.configuration, "tajne")));
        }

        [Fact]
        public void ImportListsTagSearchesAndMakesProfiles_WrongPasswordRefused_DeleteOnServer()
        {
            var phone = new Phone();
            phone.Do("tap " + phone.Device.Name);
            SetAddress("10.0.0.1");
            // Two exports under one tag, one without a password, each with its own address; the
            // address is reset afterwards, so imported values cannot come from the local profile.
            Export(phone, "Plain", "", "podstawowy");
            SetAddress("10.0.0.2");
            Export(phone, "Locked", "tajne", "podstawowy");
            SetAddress("192.168.1.10");

            phone.User.Will((string)null); // tag prompt cancelled: tag "podstawowy"
            phone.Do("tap Importuj");
            Assert.Contains("Plain", phone.Screen);
            // "lock" matches "Locked", so the search ignores case.
            phone.Do("type searchBar lock");
            Assert.DoesNotContain("Plain", phone.Screen);

            phone.User.Will("zle");
            phone.Do("tap Locked");
            Assert.True(phone.User.Saw("toast: Błędne hasło."));
            // A wrong password creates no profile; only Podstawowy exists.
            Assert.Single(phone.Profiles());

            phone.User.Will("tajne");
            // Plain was exported with an empty password, so it imports without a prompt, and the
            // single queued answer goes to Locked.
            phone.Do("tap Locked", "type searchBar ", "tap Plain");
            Assert.Equal("10.0.0.2", phone.Config("Locked")["address"]);
            Assert.Equal("10.0.0.1", phone.Config("Plain")["address"]);

            // "Tak" confirms the deletion and "tajne" answers the password prompt that follows.
            phone.User.Will("Tak", "tajne");
            phone.Do("tap Locked/Usuń");
            Assert.True(phone.User.Saw("toast: Usunięto profil z serwera."));
            Assert.Equal("Plain", OnServer(phone).Single().name);

            phone.User.Will("brak"); // a tag with no profiles
            phone.Do("back", "tap Importuj");
            Assert.Contains("Nie udało się pobrać profili", phone.Screen);
        }

        [Fact]
        public void UpdateCheckOffersNewerVersion_SaysNoneOrError_LinksOpen()
        {
            var phone = new Phone();
            Directory.CreateDirectory(Path.Combine(phone.Data, "upd_storage"));
            // Writes the update listing whose SDF3Konfigurator line carries the version under
            // test.
            void Storage(string version) => File.WriteAllText(Path.Combine(phone.Data, "upd_storage", "update_sdf3.txt"),
                "SDF3\nSDF3Konfigurator|" + version + "|x\n");
            phone.Do("menu", "tap O Programie", "tap Dowiedz się więcej", "tap Pobierz");
            // The About page's links are opened as uris, which the scripted user records.
            Assert.True(phone.User.Saw("uri: https://drive.google.com/"));
            Assert.True(phone.User.Saw("uri: " + ApiClient.storageUrl + "ConnectionTest.apk"));

            Storage("1.32");
            phone.User.Will("Tak");
            phone.Do("tap Sprawdź aktualizację");
            // 1.32 is offered as newer but 1.31 is not; "Tak" opens the download of the app's apk.
            Assert.True(phone.User.Saw("Wykryto nowszą wersję, pobrać?"));
            Assert.True(phone.User.Saw("uri: " + ApiClient.storageUrl + "SDF3Konfigurator.apk"));

            Storage("1.31");
            phone.Do("tap Sprawdź aktualizację");
            Assert.True(phone.User.Saw("toast: Brak nowszych wersji do pobrania!"));

            // Pointing the static storage URL at an unused local port makes the request fail.
            ApiClient.storageUrl = "http://127.0.0.1:1/upd_storage/"; // nothing listens there
            phone.Do("tap Sprawdź aktualizację");
            Assert.True(phone.User.Saw("toast: Błąd sprawdzania aktualizacji"));
        }

        [Fact]
        public void AesHelper_WrongPasswordGivesNothing()
        {
            var data = Encoding.ASCII.GetBytes("\u0002SET-frames\u0004");
            var c = AesHelper.EncryptConfig(data, "tajne");
            // A wrong password yields null rather than an exception.
            Assert.Null(AesHelper.DecryptConfig(c, "zle"));
            Assert.Equal(data, AesHelper.DecryptConfig(c, "tajne"));
        }
    }
}
