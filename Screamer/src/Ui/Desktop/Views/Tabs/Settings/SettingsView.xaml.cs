/*
 * Code-behind for the settings tab that passes audio device selection changes to its
 * SettingsViewModel whenever that model is the DataContext.
 */
using System;
using System.Windows.Controls;

namespace Screamer.Ui.Desktop.Views.Tabs.Settings;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }

    private void AudioDevice_SelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is SettingsViewModel model)
        {
            model.OnAudioDeviceChanged();
        }
    }
}
