/*
 * Binds configuration items, looked up by numeric type id, to form controls and moves values
 * between them in both directions. Pages register controls in the configAssign map with AddAssign,
 * or take over another page's map with copyConfig. LoadFormAssign pushes each item's value1 into
 * its Switch, Entry or Picker, and SaveAssign reads the controls back into value1 and hands each
 * item to the data store. Both passes use the model's GetItemByTypeID and skip ids it does not
 * resolve. Switches are stored as the strings "yes" and "no".
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Plugin.Toast;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Services;
using SDF3Konfigurator.ViewModels;
using Xamarin.Forms;

namespace SDF3Konfigurator.Views
{
    public class ConfigurablePage
    {
        /// <summary>
        /// Keyed by config item type id, so each id can point to one control only.
        /// </summary>
        protected Dictionary<int, View> configAssign = new Dictionary<int, View>();

        /// <summary>
        /// Tworzy nową konfiguracje dla strony
        /// </summary>
        /// <param name="tmp">poprzednia strona</param>
        public void copyConfig(ConfigurablePage tmp)
        {
            // The same View instances are shared with the source page, not new controls; a key
            // already present here makes AddAssign throw.
            foreach (var i in tmp.configAssign)
            {
                AddAssign(i.Key, i.Value);
            }
        }


        /// <summary>
        /// Przypisanie identyfikatora configITEM do zadeklarowego wewnątrz klasy Page potomnej przedmiotu view
        /// </summary>
        /// <param name="id">identyfikator pobierany dynamicznie z pliku configuratora</param>
        /// <param name="view">przedmiot UI wyświetlany na stronie/kontrolka - wartość</param>
        public void AddAssign(int id, View view)
        {
            // Dictionary.Add throws ArgumentException on a duplicate id instead of replacing the
            // control.
            configAssign.Add(id, view);
        }

        public void ClearAssign()
        {
            // Gives a fresh empty map rather than emptying the existing one.
            configAssign = new Dictionary<int, View>();
        }

        /// <summary>
        /// Zapisanie danych z formularza do danych w pliku configuratora
        /// </summary>
        /// <param name="model">wskaźnik na model - aktualny</param>
        /// <param name="dataStore">wskaźnik na bazę danych</param>
        public void SaveAssign(ConfigViewModel model, ConfigDataStore dataStore)
        {
            // Every resolved item is passed to the store, even when its control is of another type
            // and value1 was left unchanged.
            foreach (var i in configAssign)
            {
                View v = i.Value;
                ConfigItem item = model.GetItemByTypeID(i.Key);
                if (item!=null)
                {
                    if (v is Switch s)
                    {
                        if (s.IsToggled)
                        {
                            item.value1 = "yes";
                        }
                        else
                        {
                            item.value1 = "no";
                        }
                    }
                    else if (v is Entry e)
                    {
                        try
                        {
                            if (Regex.IsMatch(e.Text, "^[0-9]+(\\.[0-9]+){3}$"))
                            {
                                item.value1 = Regex.Replace(e.Text, "0*([0-9]+)", "${1}");
                            }
                            else
                            {
                                item.value1 = e.Text;
                            }
                        }
                        catch (Exception)
                        {
                            // Reached when Regex throws, such as on a null Text; the raw text is
                            // still stored and the user gets a toast.
                            item.value1 = e.Text;
                            CrossToastPopUp.Current.ShowToastMessage("Błąd danych");
                        }
                    }
                    else if (v is Picker p)
                    {
                        if (p.SelectedItem is IdentyficatorItem ip)
                        {
                            item.value1 = ip.Value;
                        }
                        else if(p.SelectedItem is InterfaceDetail ida)
                        {
                            item.value1 = ida.Value;
                        }
                        else if (p.SelectedItem != null)
                        {
                            item.value1 = p.SelectedItem.ToString();
                        }
                        
                    }
                    dataStore.UpdateItemAsync(item);
                }
            }
        }

        /// <summary>
        /// Załadowanie danych do formularza ze zdefiniowanych wartości
        /// </summary>
        /// <param name="model">wskaźnik na dane uzupełniane w configu</param>
        public void LoadFormAssign(ConfigViewModel model)
        {
            foreach (var i in configAssign)
            {
                View v = i.Value;
                ConfigItem item = model.GetItemByTypeID(i.Key);
                if (item!=null)
                {
                    if (v is Switch s)
                    {
                        // Any value other than exactly "yes", including null, leaves the switch
                        // off.
                        if ((item.value1 == "yes"))
                        {
                            s.IsToggled = true;
                        }
                        else
                        {
                            s.IsToggled = false;
                        }
                    }
                    else if (v is Entry e)
                    {
                        e.Text = item.value1;
                    }
                    else if (v is Picker p)
                    {
                        // Picker items are matched by their Value field; if none matches, the
                        // current selection is left as it is.
                        if(p.ItemsSource is List<IdentyficatorItem> id)
                        {
                            foreach (IdentyficatorItem item2 in p.ItemsSource)
                            {
                                if (item2.Value == item.value1)
                                {
                                    p.SelectedItem = item2;
                                    break;
                                }
                            }
                        }
                        else if (p.ItemsSource is List<InterfaceDetail> det)
                        {
                            foreach (InterfaceDetail item2 in p.ItemsSource)
                            {
                                if (item2.Value == item.value1)
                                {
                                    p.SelectedItem = item2;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Plain pickers get the stored string itself as the selected item.
                            p.SelectedItem = item.value1;
                        }

                    }
                }
            }
        }
        

    }
}
