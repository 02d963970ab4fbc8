/*
 * Code-behind for a pulse-input settings form whose controls are remapped to different config ids
 * by the selected port, pin and slot. A picker change first saves under the current mapping,
 * unless loading, then rebuilds the mapping and refills the form. Each edit therefore lands on the
 * selection it was made under. isLoading suppresses the saves that filling the controls would
 * otherwise trigger.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SDF3Konfigurator.ViewModels;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpulsesConfigPage : ContentPage
    {
        ImpulsesViewModel viewModel;
        ConfigurablePage configDefinition;
        bool isLoading = true;

        public ImpulsesConfigPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = viewModel = new ImpulsesViewModel();
            configDefinition = new ConfigurablePage();

            // polaryzacja: zapisywany jest indeks na liście ("0" = "Aktywne 0", "1" = "Aktywne 1")
            polarity.ItemsSource = viewModel.PolarizationList.Select((name, i) => new IdentyficatorItem(name, i.ToString())).ToList();
            // Thirty-two entries, "Slot 1" to "Slot 32"; the selected index 0–31 offsets the slot
            // value id.
            pickslot.ItemsSource = Enumerable.Range(1, 32).Select(i => "Slot " + i).ToList();

            // Starting every picker at index 0 makes the first mapping port 0, pin 0, slot 1.
            pickpin.SelectedIndex = 0;
            pickslot.SelectedIndex = 0;
            pickport.SelectedIndex = 0;

            viewModel.LoadItemsCommand.Execute(null);
        }

        void loadConfigDefinition()
        {
            int port = pickport.SelectedIndex;
            int ch = pickpin.SelectedIndex;

            // Port 0 and port 3 use a pin; ports 0–2 show a face value, ports 0–1 show pulse
            // limits, port 2 shows timing, and port 3 shows slots.
            pinStack.IsVisible = port == 0 || port == 3;
            faceStack.IsVisible = port < 3;
            pulseStack.IsVisible = port < 2;
            timeStack.IsVisible = port == 2;
            slotStack.IsVisible = port == 3;

            // Old assignments are cleared first, so no control stays bound to the previous
            // selection's id.
            configDefinition.ClearAssign();

            // With any picker unselected, the form is left with no assignments.
            if (port < 0 || ch < 0 || pickslot.SelectedIndex < 0)
                return;

            if (port < 2)
            {
                // Port 0 gives each pin a block of seven consecutive ids in the order of the views
                // below; for example, pin 2 starts at CDIP0_Active + 14. Port 1 uses one fixed
                // block whatever the pin.
                int start = port == 0 ? (int)ConfigType.CDIP0_Active + 7 * ch : (int)ConfigType.CDIP0P1_Active;
                View[] views = { active, card, faceValue, minZero, minOne, maxZero, maxOne };
                for (int i = 0; i < views.Length; i++)
                    configDefinition.AddAssign(start + i, views[i]);

                // Polarity and detection ids are per pin on port 0 and fixed on port 1.
                configDefinition.AddAssign(port == 0 ? (int)ConfigType.CDIP0_PulsePolarity + ch : (int)ConfigType.CDIP0P1_PulsePolarity, polarity);
                configDefinition.AddAssign(port == 0 ? (int)ConfigType.CDIP0K1_DetectionMethod + ch : (int)ConfigType.CDIP1_DetectionMethod, detection);
            }
            else if (port == 2)
            {
                configDefinition.AddAssign((int)ConfigType.CDIP0P2_Active, active);
                configDefinition.AddAssign((int)ConfigType.CDIP0P2_CoinType, card);
                configDefinition.AddAssign((int)ConfigType.CDIP0P2_FaceValue, faceValue);
                configDefinition.AddAssign((int)ConfigType.CDIP0P2_impulseLength, pulseLen);
                configDefinition.AddAssign((int)ConfigType.CDIP0P2_impulseTolerance, tolerance);
            }
            else
            {
                // Any port above 2: card payment is one shared id, active is per pin, and the slot
                // value is offset by the slot index; for example, Slot 5 maps to
                // CD_BIN_Slot_Value1 + 4.
                configDefinition.AddAssign((int)ConfigType.CDIP6_CardPayment, card);
                configDefinition.AddAssign((int)ConfigType.CD_B0_1_Active + ch, active);
                configDefinition.AddAssign((int)ConfigType.CD_BIN_Slot_Value1 + pickslot.SelectedIndex, slotValue);
            }
        }

        void loadForm()
        {
            // Restores the caller's flag afterwards, so a refill during the initial load does not
            // clear it early.
            bool wasLoading = isLoading;
            isLoading = true;

            loadConfigDefinition();
            configDefinition.LoadFormAssign(viewModel);

            isLoading = wasLoading;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            while (!viewModel.Loaded)
                await Task.Delay(100);

            loadForm();
            isLoading = false;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs before loadForm while the old mapping is still in place, so the values still
            // shown are saved to the previous selection's ids.
            if (!isLoading)
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);

            loadForm();
        }

        void BtnSave_Clicked(object sender, EventArgs e)
        {
            configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);

            CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", ToastLength.Short);
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
        }
    }
}
