/*
 * Toggles an ImageButton between two icons on each tap and flips HidePassword, raising
 * PropertyChanged only when the value really changes so bindings to it update.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace SDF3Konfigurator.Views
{
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _hidePassword = true;

        public string ShowIcon { get; set; }

        public string HideIcon { get; set; }

        public bool HidePassword {
            get {
                return _hidePassword;
            }
            set {
                if (_hidePassword != value) {
                    _hidePassword = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
                }
            }
        }

        protected override void Invoke(ImageButton sender)
        {
            // The icon is picked from the state before the flip: starting hidden, the first tap
            // shows ShowIcon and sets HidePassword to false.
            sender.Source = HidePassword ? ShowIcon : HideIcon;
            HidePassword = !HidePassword;
        }
    }
}
