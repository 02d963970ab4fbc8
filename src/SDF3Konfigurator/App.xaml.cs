using SDF3Konfigurator.Views;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace SDF3Konfigurator
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // MainPage is built before Globals.init() runs, so the page's constructor must not
            // rely on anything init sets up.
            MainPage = new MainPage();
            Globals.init();
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
