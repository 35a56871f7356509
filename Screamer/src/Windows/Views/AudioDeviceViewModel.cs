/*
 * Wraps an audio device menu item for binding: Header and IsChecked read through to the item on
 * each access, and SelectCommand calls the item's Select.
 */
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;

namespace Screamer.Windows.Views
{
    public class AudioDeviceViewModel
    {
        private readonly AudioDeviceMenuItem menuItem;

        public AudioDeviceViewModel(AudioDeviceMenuItem menuItem)
        {
            this.menuItem = menuItem;

            SelectCommand = new RelayCommand(() => menuItem.Select());
        }

        public IRelayCommand SelectCommand { get; }

        public string Header { get => menuItem.Header; }

        public bool IsChecked { get => menuItem.IsChecked; }
    }
}
