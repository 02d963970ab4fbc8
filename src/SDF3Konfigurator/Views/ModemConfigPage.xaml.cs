/*
 * Edits modem settings: six config types are paired with the page's controls in the constructor,
 * then the form is filled from the view model after it finishes loading. OnAppearing runs the load
 * command, polls the view model's Loaded flag, fills the controls and only then clears isLoading.
 * The save button and both switch handlers write the controls back through the view model's config
 * store.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.ViewModels;
using Plugin.Toast;
using Newtonsoft.Json;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModemConfigPage : ContentPage
    {
        ConfigurablePage configDefinition;
        private ModemConfigViewModel viewModel;
        /// <summary>
        /// Stays true until the form is filled, so the switch handlers ignore Toggled events raised
        /// while loaded values are being placed into the controls.
        /// </summary>
        private bool isLoading = true;

        public ModemConfigPage()
        {
            isLoading = true;

            InitializeComponent();

            BindingContext = this.viewModel = new ModemConfigViewModel();

            configDefinition = new ConfigurablePage();
            configDefinition.AddAssign((int)ConfigType.PPPUSER, user);
            configDefinition.AddAssign((int)ConfigType.PPPPASSWORD, password);
            configDefinition.AddAssign((int)ConfigType.SIMPIN, pinsim);
            configDefinition.AddAssign((int)ConfigType.DIALUPNUMBER, phone);
            configDefinition.AddAssign((int)ConfigType.APN, apn);
            configDefinition.AddAssign((int)ConfigType.ACTIVE3G, active3g);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            viewModel.LoadItemsCommand.Execute(null);

            // Polls every 100 ms with no timeout; if Loaded never turns true, the form stays empty
            // and toggles never save.
            while (!viewModel.Loaded)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }

            configDefinition.LoadFormAssign(viewModel);

            isLoading = false;
        }

        void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Unlike the switch handlers, this saves even while isLoading is still true.
            configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!");
        }

        void Activecom5_Toggled(object sender, ToggledEventArgs e)
        {
            if (isLoading == false)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        void Active3g_Toggled(object sender, ToggledEventArgs e)
        {
            if (isLoading == false)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }
    }
}
