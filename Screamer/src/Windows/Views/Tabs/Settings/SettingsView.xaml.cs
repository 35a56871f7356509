/*
 * Code-behind that passes an audio device selection change to
 * SettingsViewModel.OnAudioDeviceChanged, and ignores it when DataContext is not a
 * SettingsViewModel.
 */
using System.Windows.Controls;

namespace Screamer.Windows.Views.Tabs.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void AudioDevice_SelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            if (DataContext is SettingsViewModel dataContext)
            {
                dataContext.OnAudioDeviceChanged();
            }
        }
    }
}
