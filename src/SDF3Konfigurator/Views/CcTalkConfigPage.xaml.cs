/*
 * Edits the settings of three ccTalk devices, and of sixteen pins for each device, where each pin
 * has three values: pinactive, cardactive and facevalue. Two pickers choose the device and pin.
 * loadConfigDefinition maps the page's controls to the config IDs of that selection in
 * configDefinition, and loadConfiguration reloads the view model and fills the controls through
 * that mapping. Picker changes, switch toggles and the save button write the controls back through
 * SaveAssign, then check that active devices have distinct IDs. The isLoading flag blocks those
 * writes while the controls are being filled.
 */
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.ViewModels;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CcTalkConfigPage : ContentPage
    {
        /// <summary>
        /// Maps controls to config IDs for the current selection. Handlers save through it before
        /// rebuilding it, so at save time it still describes the previous selection.
        /// </summary>
        ConfigurablePage configDefinition;
        CcTalkViewModel viewModel;
        int prevoiusIndex;
        /// <summary>
        /// Set at construction and again for every reload, and cleared only after LoadFormAssign
        /// finishes. While it is set, the change handlers skip saving, so filling the controls is
        /// not written back as a user edit.
        /// </summary>
        private bool isLoading = true;

        public CcTalkConfigPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = this.viewModel = new CcTalkViewModel();
            configDefinition = new ConfigurablePage();
            // Starts on device 0, pin 0, because loadConfigDefinition does nothing while either
            // index is negative.
            pickcctalk.SelectedIndex = 0;
            pickpin.SelectedIndex = 0;
        }

        /// <summary>
        /// Finds config IDs by offset rather than by name. This assumes each device has two
        /// consecutive IDs from CD_ccT0_Active, and each pin has three consecutive IDs from
        /// CD_ccT0_0_Active, in device-major order.
        /// </summary>
        public void loadConfigDefinition()
        {
            ConfigurablePage pagedef = new ConfigurablePage();

            if (pickcctalk.SelectedIndex < 0 || pickpin.SelectedIndex < 0)
                return;

            int idx = 0;
            int start = (int)ConfigType.CD_ccT0_Active;
            int done = 0;

            // Each pass clears and reassigns, so only the pass for the selected device survives.
            // For device 1, pass 0 assigns start+0 and start+1, then pass 1 assigns start+2 and
            // start+3 and breaks. An index above 2 leaves device 2's IDs.
            for (int c = 0; c < 3; c++)
            {
                configDefinition.ClearAssign();
                configDefinition.AddAssign(start + idx++, cctalkactive);
                configDefinition.AddAssign(start + idx++, cctalkid);

                if (c == pickcctalk.SelectedIndex)
                    break;
            }
            
            done = 0;
            idx = 0;
            start = (int)ConfigType.CD_ccT0_0_Active;

            // The ID base is start + 3*(16*device + pin). For device 1, pin 2, idx reaches 54
            // before the matching pass, which assigns start+54 to start+56. The done flag is
            // needed because break only leaves the inner loop.
            for (int c = 0; c < 3 && done==0; c++)
            {
                for (int p = 0; p < 16; p++)
                {
                    pagedef.ClearAssign();
                    pagedef.AddAssign(start + idx++, pinactive);
                    pagedef.AddAssign(start + idx++, cardactive);
                    pagedef.AddAssign(start + idx++, facevalue);

                    if (pickcctalk.SelectedIndex == c && pickpin.SelectedIndex == p)
                    {
                        done = 1;
                        break;
                    }
                }
            }
            // The pin IDs are built in a separate pagedef. Calling ClearAssign on configDefinition
            // in this loop would have dropped the device assignments made above.
            configDefinition.copyConfig(pagedef);
        }

        /// <summary>
        /// Declared async void, so callers neither wait for it nor see its exceptions. It polls
        /// every 100 ms until the view model sets Loaded, with no time limit, and only then fills
        /// the controls.
        /// </summary>
        async void loadConfiguration()
        {
            isLoading = true;
            viewModel.Loaded = false;
            viewModel.LoadItemsCommand.Execute(null);
            while (viewModel.Loaded == false)
                await Task.Delay(100);

            // Filling the controls may raise their change events. isLoading is still true at this
            // point, so those handlers do not save.
            configDefinition.LoadFormAssign(viewModel);
            isLoading = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited, so OnAppearing returns before the configuration has loaded. The reload
            // runs every time the page appears.
            loadConfiguration();
        }

        /// <summary>
        /// Reads the stored items, not the controls, so it sees only what SaveAssign has already
        /// written. Callers run it after saving, so the toast warns about a conflict but does not
        /// stop the save.
        /// </summary>
        async void allowToSave()
        {
            ConfigItem p1 = viewModel.GetItemByTypeID((int)ConfigType.CD_ccT0_DeviceID);
            ConfigItem p2 = viewModel.GetItemByTypeID((int)ConfigType.CD_ccT1_DeviceID);
            ConfigItem p3 = viewModel.GetItemByTypeID((int)ConfigType.CD_ccT2_DeviceID);

            ConfigItem a1 = viewModel.GetItemByTypeID((int)ConfigType.CD_ccT0_Active);
            ConfigItem a2 = viewModel.GetItemByTypeID((int)ConfigType.CD_ccT1_Active);
            ConfigItem a3 = viewModel.GetItemByTypeID((int)ConfigType.CD_ccT2_Active);

            // A conflict needs two devices that share value1 and both have "yes" as their active
            // value. For example, devices 0 and 2 both active with the same ID match the second
            // clause. An inactive device may share an ID.
            if ((p1.value1 == p2.value1 && a1.value1 == "yes" && a2.value1 == "yes") || 
                (p1.value1 == p3.value1 && a1.value1 == "yes" && a3.value1 == "yes") ||
                (p2.value1 == p3.value1 && a2.value1 == "yes" && a3.value1 == "yes"))
            {
                Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Błąd! Identyfikatory aktywnych MDB muszą być różne! Zmień identyfikator i zapisz zmiany ponownie.", Plugin.Toast.Abstractions.ToastLength.Long);
            }
        }

        private void Pickcctalk_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isLoading)
            {
                // Saving must come before loadConfigDefinition. Otherwise the controls, which
                // still show the previous device or pin, would be written under the new
                // selection's IDs.
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }

            loadConfigDefinition();
            loadConfiguration();
        }
        private void Pickpin_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }

            loadConfigDefinition();
            loadConfiguration();
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // The toast appears even while isLoading is set, when nothing is saved.
            Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", Plugin.Toast.Abstractions.ToastLength.Short);

            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }

        /// <summary>
        /// Writes straight to the store, bypassing configDefinition and the isLoading check. The
        /// UpdateItemAsync task is not awaited, so this method returns before the store finishes.
        /// </summary>
        void pinSet(int id, bool value)
        {
            ConfigItem item = viewModel.GetItemByTypeID(id);

            if (value)
                item.value1 = "yes";
            else
                item.value1 = "no";

            viewModel.ConfigDataStore.UpdateItemAsync(item);
        }

        /// <summary>
        /// Sets the active flag for all sixteen pins of the selected device, whichever pin is
        /// shown.
        /// </summary>
        void setPins(bool value)
        {
            if (pickcctalk.SelectedIndex < 0)
                return;

            // Keeps the visible switch in step with the values written below for the shown pin.
            pinactive.IsToggled = value;

            // A device index outside 0 to 2 matches no case, so only the switch changes.
            switch(pickcctalk.SelectedIndex)
            {
                case 0:
                    {
                        pinSet((int)ConfigType.CD_ccT0_0_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_1_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_2_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_3_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_4_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_5_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_6_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_7_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_8_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_9_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_10_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_11_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_12_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_13_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_14_Active, value);
                        pinSet((int)ConfigType.CD_ccT0_15_Active, value);
                        break;
                    }
                case 1:
                    {
                        pinSet((int)ConfigType.CD_ccT1_0_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_1_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_2_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_3_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_4_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_5_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_6_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_7_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_8_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_9_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_10_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_11_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_12_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_13_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_14_Active, value);
                        pinSet((int)ConfigType.CD_ccT1_15_Active, value);
                        break;
                    }
                case 2:
                    {
                        pinSet((int)ConfigType.CD_ccT2_0_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_1_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_2_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_3_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_4_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_5_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_6_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_7_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_8_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_9_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_10_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_11_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_12_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_13_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_14_Active, value);
                        pinSet((int)ConfigType.CD_ccT2_15_Active, value);
                        break;
                    }
            }
        }

        private void btnPinsOFF_Clicked(object sender, EventArgs e)
        {
            setPins(false);
        }

        private void btnPinsOn_Clicked(object sender, EventArgs e)
        {
            setPins(true);
       }

        /// <summary>
        /// The three toggle handlers save on every change. Each saves the whole current mapping,
        /// not only the switch that changed.
        /// </summary>
        private void Cctalkactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }

        private void Pinactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }
        private void Cardactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }
    }
}
