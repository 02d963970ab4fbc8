/*
 * Lists stored profiles through a ProfilesViewModel that is also the binding context, and loads
 * them on appearance only while the list is empty. Tapping a profile or exporting one puts it in
 * Globals.profile before navigating, so the next page reads it from there. Deleting a profile and
 * sending the configuration only publish MessagingCenter messages, and their subscribers do the
 * work. The Bluetooth actions first check the connection, and the back button closes the app only
 * on a second press within 3000 ms.
 */
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilesPage : ContentPage
    {
        ProfilesViewModel viewModel;
        /// <summary>
        /// This is null when the application's main page is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Holds milliseconds; because it starts at 0, the first back press always shows the toast.
        /// </summary>
        long lastPress;

        public ProfilesPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new ProfilesViewModel();
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            await DisplayAlert("Item Tapped", "An item was tapped.", "OK");

            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reloading only an empty list keeps items when returning to the page; Import_Clicked
            // clears them to force a reload.
            if (viewModel.Items.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);
        }
        
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var newProfile= new EditProfilePage();
            await Navigation.PushModalAsync(new NavigationPage(newProfile));
        }

        async void ItemsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Globals.profile = (Profile)e.Item;
            await RootPage.NavigateFromCode((int)EMenuItems.SIMPLE);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var result=await DisplayAlert("Usunąć?","Czy na pewno usunąć profil","Tak","Nie");
            if(result == true)
            {
                Button btn = (Button)sender;
                // The CommandParameter must be an int profile id; subscribers to "DelProfileId"
                // perform the deletion.
                MessagingCenter.Send<ProfilesPage,int>(this,"DelProfileId", (int)btn.CommandParameter);
            }
            
        }
        void SendTest_Clicked(object sender, EventArgs e)
        {
            if (Globals.bluetooth.isConnected())
            {
                byte[] test_packet = new byte[] { 7, 7, 7, 7, 7, 7, 7, 7, 5 };
                Globals.bluetooth.Write(test_packet, 0, test_packet.Length);

                // The reply overwrites the sent bytes in the same buffer, and only its first byte
                // is printed.
                Globals.bluetooth.Read(test_packet, 0, test_packet.Length);
                Console.WriteLine("READ: {0}\n\n\n\n\n\n", test_packet[0]);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            long currentTicks = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            // For example, presses at 10000 and 12500 differ by 2500, so the app closes; presses
            // at 10000 and 14000 differ by 4000, so the toast shows again and lastPress becomes
            // 14000.
            if (currentTicks - lastPress > 3000)
            {
                Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Wciśnij jeszcze raz by zamknąć aplikację", Plugin.Toast.Abstractions.ToastLength.Short);
                lastPress = currentTicks;
            }
            else
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return false;
            }
            // Returning true consumes the press, so the page stays open.
            return true;
        }

        private void BtnSend_Clicked(object sender, EventArgs e)
        {
           if(Globals.bluetooth.isConnected())
            {
                Globals.progressDlg.ShowDlg();
                Globals.progressDlg.SetProgressData(0, "Wysyłanie konfiguracji...");
                try
                {
                    MessagingCenter.Send(this, "SendCfgPacket");
                    // The dialog is hidden on both the success path and the failure path.
                    Globals.progressDlg.HideDlg();

                    Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Konfiguracja wysłana poprawnie", Plugin.Toast.Abstractions.ToastLength.Short);
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Błąd wysyłania", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
           else
           {
                DisplayAlert("Brak połączenia Bluetooth", "Jeśli ustanowiłeś połączenie, to poczekaj kilka sekund i spróbuj ponownie. Jeśli nie, połącz się z urządzeniem.", "Ok");
           }
        }

        private async void BtnExport_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            // Looks the profile up by the primary key stored in the button's CommandParameter.
            Globals.profile = await Globals.dbConnection.GetAsync<Profile>(btn.CommandParameter);
            await this.Navigation.PushAsync(new ExportProfilePage());
        }

        private async void Import_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new ImportProfilePage());
            // The emptied list makes OnAppearing reload the profiles when the user comes back from
            // the import page.
            viewModel.Items.Clear();
        }
    }
}
