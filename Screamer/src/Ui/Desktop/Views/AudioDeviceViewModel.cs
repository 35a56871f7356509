/*
 * Wraps one audio device menu item for binding: the header and checked state are read from the
 * item on each access, and the select command calls the item's Select method.
 */
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Ui.ApplicationModels.Audio;

namespace Screamer.Ui.Desktop.Views
{

    public class AudioDeviceViewModel
    {
        private readonly AudioDeviceMenuItem menuItem;

        public RelayCommand SelectCommand { get; }

        public string Header => menuItem.Header;

        public bool IsChecked => menuItem.IsChecked;

        public AudioDeviceViewModel(AudioDeviceMenuItem menuItem)
        {
            this.menuItem = menuItem;
            SelectCommand = new RelayCommand(menuItem.Select);
        }
    }
}
