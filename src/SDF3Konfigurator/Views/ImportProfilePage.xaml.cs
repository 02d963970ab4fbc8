/*
 * Lists profiles, imports a chosen one and deletes profiles from the server. Importing an
 * encrypted profile asks for a password, then decrypts the stored configuration. The result counts
 * as valid only if it starts with the packet-begin byte. A new local profile is then stored, made
 * current in Globals.profile, and the decrypted bytes are handed to Globals.protocol.onData.
 * Deletion checks the password the same way before calling the server. While the page is visible
 * it handles Globals.packetRecived, turning each packet into a config item update.
 */
using Plugin.Toast;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using SDF3Konfigurator.Views;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportProfilePage : ContentPage
    {
        /// <summary>
        /// The same instance is assigned to BindingContext, which searchBar_TextChanged reads back.
        /// </summary>
        ImportProfileViewModel viewModel;
        public ImportProfilePage()
        {
            InitializeComponent();

            BindingContext = viewModel =  new ImportProfileViewModel();
        }

        private async void ItemsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PromptResult config = null;

            var itemSelected = (Profile)e.Item;
            if (itemSelected.isEncrypted)
            {
                config = await UserDialogs.Instance.PromptAsync("", "Hasło:", "Ok", "Anuluj", "", InputType.Default);
            }

            // config stays null for unencrypted profiles, and the save check below treats null as
            // "no password needed". Cancelling the prompt leaves config.Ok false, so no dialog is
            // shown and nothing is saved.
            if (itemSelected.isEncrypted)
            {
                if (config.Ok)
                {
                    Globals.progressDlg.ShowDlg();
                    Globals.progressDlg.SetProgressData(0, "Zapisywanie...");
                    await Task.Delay(500);
                }
            }
            else
            {
                Globals.progressDlg.ShowDlg();
                Globals.progressDlg.SetProgressData(0, "Zapisywanie...");
                await Task.Delay(500);
            }

            // Save Item
            if ((config == null)||(config.Ok))
            {
                // For unencrypted profiles config?.Text passes null as the password.
                var dec_config = AesHelper.DecryptConfig(itemSelected.configuration, config?.Text);
                // A null result or a wrong first byte is reported as a bad password, and the
                // already shown progress dialog is hidden before returning.
                if ((dec_config == null) || (dec_config[0] != (byte)ClassSDF3ConfProt.PacketSpChar.PACKET_BEGIN_CH))
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Błędne hasło.");
                    return;
                }
                // The new profile copies only name and creation time with attr reset to 0. Its
                // settings come from the decrypted bytes passed to the protocol afterwards.
                Profile profile = new Profile
                {
                    name = itemSelected.name,
                    created = itemSelected.created,
                    attr = 0
                };
                await viewModel.AddProfile(profile);
                await viewModel.ConfigDataStore.InitProfileConfig(profile);
                // Globals.profile is set before onData runs, so the new profile is current when
                // the data is handed over.
                Globals.profile = profile;
                Globals.protocol.onData(dec_config, dec_config.Length);
                Globals.progressDlg.HideDlg();
                CrossToastPopUp.Current.ShowToastMessage("Zaimportowano poprawnie.");

            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            PromptResult config = null;

            if (await DisplayAlert("Usunąć?", "Czy na pewno usunąć profil z serwera", "Tak", "Nie"))
            {
                var btnPressed = (Button)sender;
                // The index is kept so the same entry can be removed from Items once the server
                // confirms deletion.
                var id = viewModel.Items.IndexOf((Profile)btnPressed.CommandParameter);
                var profile = viewModel.Items[id];

                if (profile.isEncrypted)
                {
                    config = await UserDialogs.Instance.PromptAsync("", "Hasło:", "Ok", "Anuluj", "", InputType.Default);
                }
                if ((config == null) || (config.Ok))
                {
                    // Decryption here serves only as a password check, and the decrypted data is
                    // discarded. The plain password text, or null, goes to DelProfile.
                    if (config != null)
                    {
                        var dec_config = AesHelper.DecryptConfig(profile.configuration, config?.Text);
                        if ((dec_config == null) || (dec_config[0] != (byte)ClassSDF3ConfProt.PacketSpChar.PACKET_BEGIN_CH))
                        {
                            Globals.progressDlg.HideDlg();
                            CrossToastPopUp.Current.ShowToastMessage("Błędne hasło.");
                            return;
                        }
                    }
                    if (await Globals.api.DelProfile(profile, config?.Text))
                    {
                        CrossToastPopUp.Current.ShowToastMessage("Usunięto profil z serwera.");
                        viewModel.Items.RemoveAt(id);
                    }
                    else
                    {
                        CrossToastPopUp.Current.ShowToastMessage("Błąd usuwania danych z serwera.");
                    }

                }

            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Globals.ClearPacketRecived();
            // OnDisappearing unsubscribes this handler, so it runs only while the page is shown.
            Globals.packetRecived += Globals_packetRecived;
        }

        private bool Globals_packetRecived(byte[] data)
        {
            List<string> acts = new List<string>();
            StringBuilder ActsData = new StringBuilder();
            ConfigItem config_item;

            // Byte 28 separates fields, and every other byte is decoded alone with code page 1250.
            // For example, the bytes A,28,B,28,C,28,D give four fields: A, B, C and D.
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 28)
                {
                    acts.Add(ActsData.ToString());
                    ActsData = new StringBuilder();
                }
                else
                {
                    ActsData.Append(Encoding.GetEncoding(1250).GetChars(data, i, 1));
                }
            }
            // The trailing field is added after the loop, so n separators yield n+1 fields.
            acts.Add(ActsData.ToString());
            config_item = new ConfigItem();
            // The first field is ignored, and the rest map to title, name and value1. Packets with
            // any other field count are dropped, and true is returned either way.
            if (acts.Count == 4)
            {
                config_item.title = acts[1];
                config_item.name = acts[2];
                config_item.value1 = acts[3];
                viewModel.ConfigDataStore.UpdateItemAsync(config_item);
            }
            return true;
        }

        protected override void OnDisappearing()
        {
            Globals.packetRecived -= Globals_packetRecived;
            base.OnDisappearing();
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var srcData = BindingContext as ImportProfileViewModel;

            ItemsListView.BeginRefresh();
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ItemsListView.ItemsSource = srcData.Items;
            }
            else
            {
                // Both sides are lower-cased for a case-insensitive substring match, so "ab"
                // matches "Lab1". Whitespace-only text restores the full list.
                ItemsListView.ItemsSource = srcData.Items.Where(i => i.name.ToLower().Contains(e.NewTextValue.ToLower()));
            }
            ItemsListView.EndRefresh();

        }
    }
}
