/*
 * Backs the impulse settings page. It offers fixed pickers of six channels, four connector modes
 * and two polarizations, and two commands: one awaits the inherited Save, the other closes the
 * page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public partial class ImpulsesViewModel : ConfigViewModel
    {
        public string ImpulsesTitle { get; set; }
        public Command SaveCommand { get; set; }
        public Command GoBackCommand { get; set; }
       
        public List<string> PinList { get; set; }
        public List<string> PortList { get; set; }
        public List<string> PolarizationList { get; set; }
                
        public ImpulsesViewModel()
        {
            ImpulsesTitle = "Ustawienia impulsów";
            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());

            PinList = new List<string>() { "Kanał 1", "Kanał 2", "Kanał 3", "Kanał 4", "Kanał 5", "Kanał 6" };
            PortList = new List<string>() { "A. Złącza: P10/P7 - 6 kanałowy, P6 - 3 kanały", "B. Złącze P10/P11 - 1 kanałowy",
                "C. Złącze P10/P7 - czasowy", "D. Złącze P10/P7 - binarny"};
            PolarizationList = new List<string>() { "Aktywne 0", "Aktywne 1" };
        }

        /// <summary>
        /// Pops the current modal page from the main page's modal stack and returns that task for
        /// the command to await.
        /// </summary>
        private System.Threading.Tasks.Task GoBack()
        {
            return Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
