/*
 * Keeps the profile list in step with the Profile table in Globals.dbConnection. A load fills
 * Items from the table sorted by name. Messages from the edit and list pages add or delete one
 * profile in both Items and the table, and a new profile also gets its configuration set up
 * through ConfigDataStore. Identify connects to Globals.currentBt if needed, then sends a text
 * command to the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using SDF3Konfigurator.Services;
using Plugin.Toast;

namespace SDF3Konfigurator.ViewModels
{
    class ProfilesViewModel : BaseViewModel
    {
        #region Public fields
        public System.Collections.ObjectModel.ObservableCollection<Profile> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command IdentifyCommand { get; set; }
        #endregion

        public ProfilesViewModel()
        {
            Title = "Profile";
            Items = new System.Collections.ObjectModel.ObservableCollection<Profile>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            IdentifyCommand = new Command(async () => await Identify());

            // The handler calls the async void AddProfile without waiting, so it returns before
            // the insert and the configuration setup finish.
            MessagingCenter.Subscribe<EditProfilePage, Profile>(
            this, "AddProfile", async (obj, item) =>
            {
                AddProfile(item);
            });

            MessagingCenter.Subscribe<ProfilesPage, Profile>(this, "DelProfile", async (obj, item) =>
            {
                await Globals.dbConnection.DeleteAsync(item);
                Items.Remove(item);
            });

            MessagingCenter.Subscribe<ProfilesPage, int>(this, "DelProfileId", async (obj, id) =>
            {
                // The loop stops right after Remove, because going on enumerating an
                // ObservableCollection after changing it throws.
                foreach (Profile p in Items)
                {
                    if(p.id == id)
                    {
                        Items.Remove(p);
                        await Globals.dbConnection.DeleteAsync(p);
                        break;
                    }
                }
              
            });
        }

        /// <summary>
        /// The progress dialog is hidden after the command is sent, after a failed connect and when
        /// Connect throws; a false result and an exception show the same toast.
        /// </summary>
        async Task Identify()
        {
            //Check Bt connection
            Globals.progressDlg.ShowDlg();
            Globals.progressDlg.SetProgressData(0, "Łączenie...");
            if (Globals.bluetooth.isConnected())
            {
               IdentifyDeviceCommand();
               Globals.progressDlg.HideDlg();
            }
            else
            {
                try
                {
                    var ret = await Globals.bluetooth.Connect(Globals.currentBt);
                    {
                        if (ret)
                        {
                            IdentifyDeviceCommand();
                            Globals.progressDlg.HideDlg();
                        } 
                        else
                        {
                            Globals.progressDlg.HideDlg();
                            CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                        }                           
                    }
                }
                catch
                {
                    Globals.progressDlg.HideDlg();
                    CrossToastPopUp.Current.ShowToastMessage("Brak połączenia Bluetooth. Upewnij się, że moduł Bluetooth został podłączony poprawnie i połącz się ponownie.", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        void IdentifyDeviceCommand()
        {
            MemoryStream Cmd;
            Cmd = new MemoryStream(100);
            BinaryWriter writeVar = new BinaryWriter(Cmd, Encoding.GetEncoding(1250));
            // Write(char[]) encodes the characters with code page 1250 and adds no length prefix,
            // so "IDENTIFY" becomes 8 bytes; the 100 given to MemoryStream is only its starting
            // capacity, and ToArray returns just those 8 bytes.
            writeVar.Write("IDENTIFY".ToCharArray());

            Globals.SendArray(Cmd.ToArray(), false);
            CrossToastPopUp.Current.ShowToastMessage("Informacja wyświetla się na urządzeniu", Plugin.Toast.Abstractions.ToastLength.Long);
        }

        /// <summary>
        /// The profile appears in Items before the insert, and its configuration is set up only
        /// after the insert has finished.
        /// </summary>
        async void AddProfile(Profile item)
        {
            Items.Add(item);
            await Globals.dbConnection.InsertAsync(item);

            //New Profile initialize
            ConfigDataStore tmpDs = new ConfigDataStore();
            await tmpDs.InitProfileConfig(item);
        }

        /// <summary>
        /// IsBusy stops a second load from starting while one runs; it is reset in finally so a
        /// failed query does not block later loads.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Items is cleared before the query, so if the query throws the list stays empty
                // instead of showing old rows.
                Items.Clear();
                List<Profile> profileList = await Globals.dbConnection.Table<Profile>().ToListAsync();

                if (profileList.Count > 0)
                    profileList = profileList.OrderBy(p => p.name).ToList();

                foreach (Profile item in profileList)
                    Items.Add(item);
            }
            catch (Exception)
            {

            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
