/*
 * Edits configuration for three MDB devices, each with 16 pin entries, through a device picker and
 * a pin picker. loadConfigDefinition maps the current selection to config type IDs bound to the
 * form controls. LoadFormAssign fills those controls from the view model, and SaveAssign writes
 * them back to the data store. The isLoading flag stops saves while controls are being filled by
 * code. Every save is followed by allowToSave, which warns with a toast when two active devices
 * share an identifier.
 */
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Plugin.Toast;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MdbConfigPage : ContentPage
    {
        private ConfigurablePage configDefinition;
        private MdbViewModel viewModel;
        /// <summary>
        /// Starts true so that handlers raised during construction and the first load do not save
        /// half-filled controls.
        /// </summary>
        private bool isLoading = true;

        public MdbConfigPage()
        {
            isLoading = true;

            InitializeComponent();

            BindingContext = viewModel = new MdbViewModel();

            configDefinition = new ConfigurablePage();

            // These assignments raise the SelectedIndexChanged handlers while isLoading is still
            // true, so the handlers only build the definition and do not save.
            pickmdb.SelectedIndex = 0;
            pickpin.SelectedIndex = 0;
        }

        /// <summary>
        /// Device IDs run in blocks of three from CD_MDB0_Active, so device t uses offsets 3t to
        /// 3t+2. Pin IDs run in blocks of three from CD_MDB0_0_Active, 16 blocks per device, so
        /// device bv and pin p use offsets (bv*16+p)*3 onward. For example, bv=1 and p=2 gives
        /// offsets 54, 55 and 56.
        /// </summary>
        public void loadConfigDefinition()
        {
            // Load config definition 
            int i, b, e, MDBTypeLoaded;
            ConfigurablePage tempConfigDef = new ConfigurablePage();

            // A picker reads -1 while its ItemsSource is being replaced. In that case the current
            // assignments are left as they are.
            if
                ((pickmdb.SelectedIndex < 0) ||
                (pickpin.SelectedIndex < 0))
            {
                return;
            }

            i = 0; // config item index

            MDBTypeLoaded = (int)ConfigType.CD_MDB0_Active;

            // mdb active, type, format     
            for (int t = 0; t < 3; t++)
            {
                // Clearing on each pass keeps only the last device's three IDs. The index i is not
                // reset, so it keeps advancing by three.
                configDefinition.ClearAssign();

                configDefinition.AddAssign(MDBTypeLoaded + i++, mdbactive);
                configDefinition.AddAssign(MDBTypeLoaded + i++, pickidentyficator);
                configDefinition.AddAssign(MDBTypeLoaded + i++, monetaryFormat32bit);

                if
                    (t == pickmdb.SelectedIndex)
                {
                    break;
                }
            }

            e = 0;
            i = 0;
            b = (int)ConfigType.CD_MDB0_0_Active;

            for (int bv = 0; bv < 3; bv++)
            {

                for (int p = 0; p < 16; p++)
                {
                    tempConfigDef.ClearAssign();

                    tempConfigDef.AddAssign(b + i++, pinactive);
                    tempConfigDef.AddAssign(b + i++, cardactive);
                    tempConfigDef.AddAssign(b + i++, facevalue);


                    if
                        ((pickmdb.SelectedIndex == bv) &&
                        (pickpin.SelectedIndex == p))
                    {
                        // Marks a match so that the outer loop also stops, leaving tempConfigDef
                        // with only the selected pin's three IDs.
                        e = 1;
                        break;
                    }
                }

                if
                    (e == 1)
                {
                    break;
                }
            }

            // Hands the pin-level assignments in tempConfigDef to configDefinition.
            configDefinition.copyConfig(tempConfigDef);
        }

        /// <summary>
        /// Polls every 100 ms until the view model reports Loaded, then fills the controls.
        /// isLoading stays true the whole time, so toggle events raised by filling do not write
        /// back.
        /// </summary>
        private async void loadConfiguration()
        {
            isLoading = true;
            viewModel.LoadItemsCommand.Execute(null);

            while (!viewModel.Loaded)
            {
                await Task.Delay(100);
            }

            configDefinition.LoadFormAssign(viewModel);

            isLoading = false;
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            loadConfiguration();
        }

        /// <summary>
        /// Compares value1 of the identifier items for each of the three device pairs. A pair
        /// counts only when both devices have Active set to "yes". For example, MDB0 and MDB2
        /// sharing an ID gives the error only while both are active. The save that has already run
        /// is not undone.
        /// </summary>
        private async void allowToSave()
        {
            ConfigItem cih1 = viewModel.GetItemByTypeID((int)ConfigType.CD_MDB0_DeviceID);
            ConfigItem cih2 = viewModel.GetItemByTypeID((int)ConfigType.CD_MDB1_DeviceID);
            ConfigItem cih3 = viewModel.GetItemByTypeID((int)ConfigType.CD_MDB2_DeviceID);

            ConfigItem cib1 = viewModel.GetItemByTypeID((int)ConfigType.CD_MDB0_Active);
            ConfigItem cib2 = viewModel.GetItemByTypeID((int)ConfigType.CD_MDB1_Active);
            ConfigItem cib3 = viewModel.GetItemByTypeID((int)ConfigType.CD_MDB2_Active);

            if
                (((cih1.value1 == cih2.value1) && (cib1.value1 == "yes") && (cib2.value1 == "yes")) ||
                 ((cih1.value1 == cih3.value1) && (cib1.value1 == "yes") && (cib3.value1 == "yes")) ||
                 ((cih2.value1 == cih3.value1) && (cib2.value1 == "yes") && (cib3.value1 == "yes")))
            {
                CrossToastPopUp.Current.ShowToastMessage("Błąd! Identyfikatory aktywnych MDB muszą być różne! Zmień identyfikator i zapisz zmiany ponownie.", Plugin.Toast.Abstractions.ToastLength.Long);
            }
        }

        private void Pickmdb_SelectedIndexChanged(object sender, EventArgs e)
        {
            int bv;
            // The prior state is kept so that the handler calls raised by refilling pickpin below
            // do not save. That state is restored at the end.
            bool wasLoading = isLoading;

            if (!isLoading)
            {
                // configDefinition still points at the previously selected device, so the controls
                // are saved under the old IDs before remapping.
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }

            isLoading = true;
            loadConfigDefinition();
            configDefinition.LoadFormAssign(viewModel);

            viewModel.PinListUpdate(pickmdb.SelectedIndex);

            bv = pickpin.SelectedIndex;
            // Setting ItemsSource to null and then reassigning it forces the picker to refresh.
            // The list change clears the selection, so the saved index is put back; this raises
            // Pickpin_SelectedIndexChanged while isLoading is true.
            pickpin.ItemsSource = null;
            pickpin.ItemsSource = viewModel.PinList;
            pickpin.SelectedIndex = bv;
            isLoading = wasLoading;
        }

        private void Pickpin_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool wasLoading = isLoading;

            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }

            isLoading = true;
            if (pickpin.IsEnabled)
            {
                // Pinactive_Toggled checks IsEnabled, so filling the pin switch during the reload
                // does not save or rebuild the pin list.
                pickpin.IsEnabled = false;
            }

            loadConfigDefinition();
            configDefinition.LoadFormAssign(viewModel);

            pickpin.IsEnabled = true;
            isLoading = wasLoading;

        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // The toast appears before the save and whether or not a save actually happens.
            CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", Plugin.Toast.Abstractions.ToastLength.Short);
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }

        private void Mdbactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }

        private void MonetaryFormat32bit_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }

        private void Pinactive_Toggled(object sender, ToggledEventArgs e)
        {
            int i;

            if ((!isLoading) && (pickpin.IsEnabled))
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();

                // Rebuilds the pin list for the current device after saving, keeping the selected
                // pin index.
                viewModel.PinListUpdate(pickmdb.SelectedIndex);
                i = pickpin.SelectedIndex;
                pickpin.ItemsSource = null;
                pickpin.ItemsSource = viewModel.PinList;
                pickpin.SelectedIndex = i;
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

        private void Pickidentyficator_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i;
            IdentyficatorItem iditem = (IdentyficatorItem)pickidentyficator.SelectedItem;

            // Identifier values "2" and "12" show the 32-bit monetary format switch and hide the
            // pin picker and face value. Every other identifier does the reverse. This handler
            // checks neither isLoading nor the saving path, because it only changes visibility and
            // the pin list.
            if (
                (iditem.Value == "2") ||
                (iditem.Value == "12")
                )
            {
                monetaryFormat32bitStack.IsVisible = true;
                pickpinStack.IsVisible = false;
                facevalueStack.IsVisible = false;
            }
            else
            {
                monetaryFormat32bitStack.IsVisible = false;
                pickpinStack.IsVisible = true;
                facevalueStack.IsVisible = true;
            }

            viewModel.PinListUpdate(pickmdb.SelectedIndex);
            i = pickpin.SelectedIndex;
            pickpin.ItemsSource = null;
            pickpin.ItemsSource = viewModel.PinList;
            pickpin.SelectedIndex = i;
        }

    }

}
