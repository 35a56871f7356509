/*
 * An observable view-model base holding a window title that notifies bindings when it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Screamer.Ui.Desktop.Windows
{
    public class WindowBase : ObservableObject
    {
        private string windowTitle;

        public virtual string WindowTitle
        {
            get => windowTitle;
            // Raises PropertyChanged on every set, even when the value is unchanged; the
            // constructor sets the field without notifying.
            set
            {
                windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        protected WindowBase(string windowTitle)
            => this.windowTitle = windowTitle;
    }
}
