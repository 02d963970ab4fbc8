/*
 * Master-detail shell that keeps one cached navigation page per menu item and, when first shown,
 * prepares Bluetooth, the progress dialog and the local SQLite database. The constructor registers
 * the XAML-defined detail as the CONFIG page and opens the database connection into Globals.
 * OnAppearing then creates the tables and seeds a default profile and an app config row when they
 * are empty. NavigateFromMenu builds missing pages lazily, sends SIMPLE to the profile page while
 * no profile is selected, and swaps Detail. NavigateFromCode does the same and then highlights the
 * matching menu entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Color;
using System.Xml.Schema;

using SDF3Konfigurator.Models;
using SDF3Konfigurator.Services;
using SQLite;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Keyed by the EMenuItems value cast to int. Each page is built once and reused, so its
        /// navigation stack survives switching between menu items.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();
        private bool isNavigatedFromCode;

        public MainPage()
        {
            InitializeComponent();
            MasterBehavior = MasterBehavior.SplitOnPortrait;

            // Registers the detail page declared in XAML as the CONFIG entry, so NavigateFromMenu
            // reuses it instead of building a second DeviceConfigPage.
            MenuPages.Add((int)EMenuItems.CONFIG, (NavigationPage)Detail);

            // Set here so the connection exists before OnAppearing awaits table creation on it.
            Globals.dbConnection = DependencyService.Get<ISQLiteDb>().GetConnection();
        }

        protected async override void OnAppearing() {
            // True only while Globals.bluetooth is unset, which is the first appearance.
            // wasBtConnected therefore records the adapter state from before EnableBluetooth, and
            // later appearances keep that first value.
            bool checkBtConnectedState = false;
            if (Globals.bluetooth == null) {
                checkBtConnectedState = true;

            }
            Globals.bluetooth = DependencyService.Get<IBluetooth>();
            
            Globals.progressDlg = DependencyService.Get<IProgressDlg>();

            if (checkBtConnectedState) {
                Globals.wasBtConnected = Globals.bluetooth.IsEnabledBluetooth();
            }
          
            Globals.bluetooth.EnableBluetooth();
            // When the adapter was off at start, this blocks the calling thread for two seconds
            // after enabling it and before init.
            if (!Globals.wasBtConnected) {
                System.Threading.Thread.Sleep(2000);
            }
            Globals.bluetooth.init();
            
                       
            //create tables if not exist
            await Globals.dbConnection.CreateTableAsync<Profile>();
            await Globals.dbConnection.CreateTableAsync<ConfigItem>();
            await Globals.dbConnection.CreateTableAsync<AppConfig>();

            
            //get data from tables

            List<Profile> profiles = await Globals.dbConnection.Table<Profile>().ToListAsync();
            // With an empty table, a default profile is inserted and the list is reloaded so
            // profiles[0] exists. ConfigDataStore then fills that profile's config items.
            if (profiles == null || profiles.Count == 0) {
                Profile prof = new Profile();
                prof.name = "Podstawowy";
                prof.attr = (int)EProfileAttrb.DEFAULT;
                prof.created = DateTime.Now;
                await Globals.dbConnection.InsertAsync(prof);
                profiles = await Globals.dbConnection.Table<Profile>().ToListAsync();

                ConfigDataStore cid = new ConfigDataStore();
                await cid.InitProfileConfig(prof);
            }

            List<AppConfig> appConfigs = await Globals.dbConnection.Table<AppConfig>().ToListAsync();
            // Only when no AppConfig row exists is a row with id 1 written, selecting profiles[0],
            // which is either the seeded profile or the first stored one.
            if (appConfigs == null || appConfigs.Count == 0) {
                Globals.appConfig = new AppConfig();
                Globals.appConfig.id = 1;
                Globals.appConfig.selectedProfileId = profiles[0].id;
                await Globals.dbConnection.InsertAsync(Globals.appConfig);
            }
            base.OnAppearing();
            
        }
        protected override void OnDisappearing() {
            
            base.OnDisappearing();
        }

        public async Task NavigateFromCode(int id)
        {
            isNavigatedFromCode = true;
            await NavigateFromMenu(id);
            // NavigateFromMenu resets the flag to false, so it is set again here and stays true
            // after this method returns.
            isNavigatedFromCode = true;
            menuPage.SelectMenuItem(id);
        }

        public async Task NavigateFromMenu(int id)
        {
            // Pages are created on first request, one per id among the four menu cases.
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)EMenuItems.CONFIG:
                        var d = new DeviceConfigPage();
                        MenuPages.Add(id, new NavigationPage(d));
                        break;
                    case (int)EMenuItems.PROFILE:
                        MenuPages.Add(id, new NavigationPage(new ProfilesPage()));
                        break;
                    case (int)EMenuItems.SIMPLE:
                        MenuPages.Add(id, new NavigationPage(new SimpleConfigPage()));
                        break;
                    case (int)EMenuItems.ABOUT:
                        MenuPages.Add(id, new NavigationPage(new AboutPage()));
                        break;
            }

            }
            Page newPage;

            // SIMPLE needs a selected profile. Without one, the PROFILE page is used instead,
            // created and cached if missing, and an alert asks the user to pick a profile.
            if (id == (int)EMenuItems.SIMPLE && Globals.profile == null) {
                newPage = null;
                if (MenuPages!=null && MenuPages.Keys != null && MenuPages.Keys.Contains((int)EMenuItems.PROFILE)) {
                    newPage = MenuPages[(int)EMenuItems.PROFILE];
                }
                if (newPage==null){
                    MenuPages.Add((int)EMenuItems.PROFILE, new NavigationPage(new ProfilesPage()));
                }
                newPage = MenuPages[(int)EMenuItems.PROFILE];
                await Application.Current.MainPage.DisplayAlert("Wybierz profil", "Aby wyświetlic ustawienia, należy wcześniej wybrac profil.", "OK");
            }
            else {
                newPage = MenuPages[id];
            }

            isNavigatedFromCode = false;
            // Nothing changes when the requested page is already the detail, so the menu only
            // closes after a real switch.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                // On Android, a 100 ms pause follows the detail swap before the menu is closed.
                if (Device.RuntimePlatform == "Android")
                    await Task.Delay(100);

                IsPresented = false;
            }
        }
        
    }
}
