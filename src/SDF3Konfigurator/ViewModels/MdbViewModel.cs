/*
 * Backs the MDB settings page with three device choices, four identifier entries and a 16-entry
 * PinList. Each PinList label shows a pin's active state read from the inherited Items groups.
 * PinListUpdate rebuilds the list for one device by starting at that device's first Active config
 * type and stepping by 3 per pin.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.ViewModels
{
    public partial class MdbViewModel : ConfigViewModel
    {
        public Command SaveCommand { get; set; }
        public Command GoBackCommand { get; set; }

        public string MdbTitle { get; set; }
        public List<string> PinList { get; set; }

        public List<string> DeviceList { get; set; }

        public List<string> Identyficator { get; set; }

        /// <summary>
        /// Sixteen fixed labels, read by index 0 to 15 in PinListUpdate.
        /// </summary>
        public List<string> PinListDef;

        public List<IdentyficatorItem> IdentyficatorItems { get; set; }

        public MdbViewModel()
        {
            MdbTitle = "Ustawienia MDB";
            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());

            PinListDef = new List<string>() { "PIN 0", "PIN 1", "PIN 2", "PIN 3", "PIN 4", "PIN 5", "PIN 6",
                "PIN 7", "PIN 8", "PIN 9", "PIN 10", "PIN 11", "PIN 12", "PIN 13", "PIN 14", "PIN 15" };
            
            PinList = new List<string>();
            // Built from whatever Items holds at construction. A pin with no matching config item
            // gets an empty state, for example "PIN 3 - ".
            PinListUpdate(0);

            DeviceList = new List<string>() { "MDB 0", "MDB 1", "MDB 2" };

            //Obsolete
            Identyficator = new List<string>() { "1: Wrzutnik Monet addr:1 (08H)", "2: Terminal Płatniczy #1 addr:2 (10H)",
                "6: Czytnik Banknotów addr: 6 (30H)", "12: Terminal Płatniczy #2 addr:12 (60H)" };


            //Update address in VM
            IdentyficatorItems = new List<IdentyficatorItem>();
            // Value holds only the address number as text; Name is the full display label.
            IdentyficatorItems.Add(new IdentyficatorItem(" 1: Wrzutnik Monet addr:1 (08H)", "1"));
            IdentyficatorItems.Add(new IdentyficatorItem(" 2: Terminal Płatniczy #1 addr:2 (10H)", "2"));
            IdentyficatorItems.Add(new IdentyficatorItem(" 6: Czytnik Banknotów addr: 6 (30H)", "6"));
            IdentyficatorItems.Add(new IdentyficatorItem("12: Terminal Płatniczy #2 addr:12 (60H)", "12"));

        }

        private System.Threading.Tasks.Task GoBack()
        {
            return Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Returns the state of the first item in any group whose type matches. It gives "Aktywny"
        /// only when value1 is exactly "yes", "Nieaktywny" for any other value including null, and
        /// "" when nothing matches.
        /// </summary>
        public string GetActivityStr(int type)
        {
            foreach (var group in this.Items)
            {
                foreach (var item in group)
                {
                    if (item.type == type)
                    {    
                        if(item.value1 == "yes")
                        {
                            return ("Aktywny");
                        }
                        else
                        {
                            return ("Nieaktywny");
                        }
                        
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Clears and refills the same List, which raises no property change from this class.
        /// </summary>
        public void PinListUpdate(int mdb)
        {
            PinList.Clear();

            int TypStart = 0;

            // Any mdb other than 0, 1 or 2 leaves TypStart at 0, so the lookups use types 0, 3, …
            // 45.
            if (mdb == 0)
            {
                //Start at 241, step 3
                TypStart = (int)ConfigType.CD_MDB0_0_Active;
            }else if (mdb == 1)
            {
                //Start at 289, step 3
                TypStart = (int)ConfigType.CD_MDB1_0_Active;
            }else if (mdb == 2)
            {
                //Start at 337, step 3
                TypStart = (int)ConfigType.CD_MDB2_0_Active;
            }

            // Pin i reads type start + 3·i; for mdb 1, PIN 15 reads CD_MDB1_0_Active + 45.
            for(int i=0; i<16; i++)
            {
                PinList.Add(PinListDef[i] + " - " + GetActivityStr(TypStart));
                TypStart += 3;
            }



        }
    }
}
