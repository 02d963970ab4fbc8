/*
 * Uploads the current device configuration as a named profile. Each time the page appears it
 * clears stored packets and subscribes a fresh ConfigViewModel, which is unsubscribed when the
 * page disappears. Save checks the tag, switches export mode on, broadcasts the export message,
 * reads the exported bytes and switches export mode off. It then encrypts the bytes with the
 * entered password and sends the profile through the API, closing the page only on success.
 */
using System;
using System.ComponentModel;
using Plugin.Toast;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;

namespace SDF3Konfigurator.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportProfilePage : ContentPage
    {
        ConfigViewModel viewModel;
        public Item Item { get; set; }

        public ExportProfilePage()
        {
            InitializeComponent();
            Item = new Item
            {
                Text = Globals.profile.name,
                Description = "",

            };
            profileName.Text = Globals.profile.name;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            Globals.ClearPacketRecived();
            // A new view model is created on every appearance, so OnDisappearing must unsubscribe
            // this same instance.
            viewModel = new ConfigViewModel();
            viewModel.Subscribe();
            viewModel.LoadItemsCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            viewModel.Unsubscribe();
            base.OnDisappearing();
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // Null or up to two characters is rejected, so "ab" fails and "abc" passes.
            if (tag_entry.Text == null || tag_entry.Text.Length <= 2)
            {
                await UserDialogs.Instance.AlertAsync("Minimalna nazwa tagu to 3 znaki.", null, null);

                return;
            }



         Globals.SetExportMode(true);
            // MessagingCenter calls subscribers synchronously, so the exported data is read right
            // after and before export mode is reset.
            MessagingCenter.Send(this, "SimpleExportCfgPacket");
         byte[] c = Globals.GetExportedData();
         Globals.SetExportMode(false);
         Profile p = new Profile();

         p.name = profileName.Text;
         p.description = description.Text;
         p.created = DateTime.Now;
         p.configuration = AesHelper.EncryptConfig(c,password.Text);
         p.tag = tag_entry.Text;

         // A null encryption result ends the save with no message shown.
         if (p.configuration == null)
         {
             return;
         }

         // isEncrypted is set only for a non-empty password.
         if (password.Text != null && password.Text.Length >0)
         {
            p.isEncrypted = true;
         }

         var result = await Globals.api.SendProfileAsync(p);

         if (result)
         {
             CrossToastPopUp.Current.ShowToastMessage("Profil został wyeskportowany.", Plugin.Toast.Abstractions.ToastLength.Short);
             await Navigation.PopAsync();
           
         }
         else
         {
             CrossToastPopUp.Current.ShowToastMessage("Błąd eksportu", Plugin.Toast.Abstractions.ToastLength.Short);
         }

     

         
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();

        }

    }
}
