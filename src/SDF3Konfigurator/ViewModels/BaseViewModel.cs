/*
 * Base for view models: setting IsBusy or Title raises PropertyChanged, even when the value is
 * unchanged, and the class exposes the item and configuration stores.
 */
using System.ComponentModel;
using Xamarin.Forms;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Services;

namespace SDF3Konfigurator.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved from DependencyService on every read, not cached in the view model.
        /// </summary>
        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>();

        /// <summary>
        /// Each view model instance creates its own ConfigDataStore.
        /// </summary>
        public ConfigDataStore ConfigDataStore { get; } = new ConfigDataStore();

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { isBusy = value; OnPropertyChanged("IsBusy"); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged("Title"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
