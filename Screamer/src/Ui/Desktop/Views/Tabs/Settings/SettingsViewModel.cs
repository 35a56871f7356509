/*
 * View model for the Settings tab, binding each user or local app setting to a property whose
 * getter reads the store's current Value and whose setter writes through Modify. Changes made
 * elsewhere reach the view through the stores' WhenUpdated streams, which re-raise PropertyChanged
 * so bindings read the getters again. The audio device list is rebuilt when audio reports
 * AudioInitialized, when local app settings change, and when the tab becomes visible. Picking a
 * device forwards its Id to the audio model. Dispose releases the three subscriptions made by the
 * runtime constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Screamer.Core.Configuration.Settings.User;
using Screamer.Core.Services.Audio;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Core.Ui.ApplicationModels.Audio.Events;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.Configuration.Settings;
using Screamer.Core.Ui.Services.Settings;
using Screamer.Ui.Desktop.Assets.Fonts;

namespace Screamer.Ui.Desktop.Views.Tabs.Settings
{
    public class SettingsViewModel : ObservableObject, ITabViewModelWithEvents
    {
        private bool disposed;
        /// <summary>
        /// Stays null when the design-time constructor is used, because that constructor never
        /// assigns it.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable subscriptions;
        private readonly IAudioModel audioModel;
        private readonly Core.Services.Settings.ISettings<Core.Configuration.Settings.UserSettings> userSettings;
        private readonly Core.Services.Settings.ISettings<LocalAppSettings> localAppSettings;

        public Brush Background { get; set; }
        /// <summary>
        /// UpdateDeviceList clears and refills this same instance rather than replacing it, so the
        /// view's binding keeps one list.
        /// </summary>
        public BindingList<AudioDevice> AudioDevices { get; }
        /// <summary>
        /// A plain auto-property that raises no change notification when set, so UpdateDeviceList
        /// raises it by hand after choosing a device.
        /// </summary>
        public AudioDevice SelectedAudioDevice { get; set; }

        public bool AutoStopWhenMuted
        {
            get => userSettings.Value.Playback.AutoStopWhenMuted;
            // The toolkit's SetProperty overload compares the old and new values with the default
            // equality comparer. When they are equal it returns without calling the callback.
            // Otherwise it runs the callback with the store and the new value, so Modify writes
            // the setting, then it raises PropertyChanged for this property. Every setter below
            // follows this pattern.
            set => SetProperty(userSettings.Value.Playback.AutoStopWhenMuted, value, userSettings,
                (u, n) => u.Modify(v => v.Playback.AutoStopWhenMuted = n));
        }

        public bool AutoStopWhenWorkspaceIsLocked
        {
            get => userSettings.Value.Playback.AutoStopWhenWorkspaceIsLocked;
            set => SetProperty(userSettings.Value.Playback.AutoStopWhenWorkspaceIsLocked, value, userSettings,
                (u, n) => u.Modify(v => v.Playback.AutoStopWhenWorkspaceIsLocked = n));
        }

        public bool AutoResumeOnStart
        {
            get => userSettings.Value.Playback.AutoResumeOnStart;
            set => SetProperty(userSettings.Value.Playback.AutoResumeOnStart, value, userSettings,
                (u, n) => u.Modify(v => v.Playback.AutoResumeOnStart = n));
        }

        /// <summary>
        /// The value goes to the store as given, with no range check here.
        /// </summary>
        public int BufferSize {
            get => localAppSettings.Value.Network.BufferSize;
            // This property is backed by local app settings, so notifications after an outside
            // change come from the localAppSettings subscription, not the user settings one.
            set => SetProperty(localAppSettings.Value.Network.BufferSize, value, localAppSettings,
                (u, n) => u.Modify(v => v.Network.BufferSize = n));
        }

        public bool DisableAddFavoriteNotification
        {
            get => userSettings.Value.UserInterface.DisableAddFavoriteNotification;
            set => SetProperty(userSettings.Value.UserInterface.DisableAddFavoriteNotification, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.DisableAddFavoriteNotification = n));
        }

        public string Proxy {
            get => localAppSettings.Value.Network.Proxy;
            set => SetProperty(localAppSettings.Value.Network.Proxy, value, localAppSettings,
                (u, n) => u.Modify(v => v.Network.Proxy = n));
        }

        public bool ProxyEnabled {
            get => localAppSettings.Value.Network.ProxyEnabled;
            set => SetProperty(localAppSettings.Value.Network.ProxyEnabled, value, localAppSettings,
                (u, n) => u.Modify(v => v.Network.ProxyEnabled = n));
        }

        public bool AlwaysOnTop
        {
            get => userSettings.Value.UserInterface.AlwaysOnTop;
            set => SetProperty(userSettings.Value.UserInterface.AlwaysOnTop, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.AlwaysOnTop = n));
        }

        public bool HideWhenClosed
        {
            get => userSettings.Value.UserInterface.HideWhenClosed;
            set => SetProperty(userSettings.Value.UserInterface.HideWhenClosed, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.HideWhenClosed = n));
        }

        public bool HideWhenMinimized
        {
            get => userSettings.Value.UserInterface.HideWhenMinimized;
            set => SetProperty(userSettings.Value.UserInterface.HideWhenMinimized, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.HideWhenMinimized = n));
        }

        public bool PreventComputerSleep
        {
            get => userSettings.Value.Playback.PreventComputerSleep;
            set => SetProperty(userSettings.Value.Playback.PreventComputerSleep, value, userSettings,
                (u, n) => u.Modify(v => v.Playback.PreventComputerSleep = n));
        }

        public bool ShowAlbumArt
        {
            get => userSettings.Value.UserInterface.ShowAlbumArt;
            set => SetProperty(userSettings.Value.UserInterface.ShowAlbumArt, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.ShowAlbumArt = n));
        }

        public bool ShowFavoritesOnly
        {
            get => userSettings.Value.UserInterface.ShowFavoritesOnly;
            set => SetProperty(userSettings.Value.UserInterface.ShowFavoritesOnly, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.ShowFavoritesOnly = n));
        }

        public bool ShowLogOnConnect
        {
            get => userSettings.Value.UserInterface.ShowLogOnConnect;
            set => SetProperty(userSettings.Value.UserInterface.ShowLogOnConnect, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.ShowLogOnConnect = n));
        }

        public bool ShowStationsOnStartup
        {
            get => userSettings.Value.UserInterface.ShowStationsOnStartup;
            set => SetProperty(userSettings.Value.UserInterface.ShowStationsOnStartup, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.ShowStationsOnStartup = n));
        }

        public bool SingleInstance
        {
            get => localAppSettings.Value.SingleInstance;
            set => SetProperty(localAppSettings.Value.SingleInstance, value, localAppSettings,
                (u, n) => u.Modify(v => v.SingleInstance = n));
        }

        public bool SystemNotificationOnTrackChange
        {
            get => userSettings.Value.UserInterface.SystemNotificationOnTrackChange;
            set => SetProperty(userSettings.Value.UserInterface.SystemNotificationOnTrackChange, value, userSettings,
                (u, n) => u.Modify(v => v.UserInterface.SystemNotificationOnTrackChange = n));
        }

        public bool AllowAutomaticErrorReports
        {
            get => userSettings.Value.Privacy.AllowAutomaticErrorReports;
            set => SetProperty(userSettings.Value.Privacy.AllowAutomaticErrorReports, value, userSettings,
                (u, n) => u.Modify(v => v.Privacy.AllowAutomaticErrorReports = n));
        }

        /// <summary>
        /// Stored as an int but shown as text. The getter formats it, for example 0 becomes "Off"
        /// and 60 becomes "60 Hz".
        /// </summary>
        public string VisualizationFrequency
        {
            get => FrequencyToString(userSettings.Value.UserInterface.VisualizationFrequency);
            // The incoming text is parsed before the comparison, so SetProperty compares ints.
            // Choosing "60 Hz" when 60 is stored writes nothing.
            set => SetProperty(userSettings.Value.UserInterface.VisualizationFrequency, StringToFrequency(value), userSettings,
                (u, n) => u.Modify(v => v.UserInterface.VisualizationFrequency = n));
        }

        public string DisplayName { get; } = "Settings";
        public string Icon { get; } = IcoMoon.Cog;
        public Tab Tab { get; } = new Tab(TabType.Settings);
        /// <summary>
        /// Built once from the static frequency list with the same formatter as the getter. Each
        /// entry therefore matches the getter's text and parses back to its int in the setter.
        /// </summary>
        public BindingList<string> VisualizationFrequencies { get; } = new BindingList<string>(UserInterfaceSettings.VisualizationFrequencies.Select(FrequencyToString).ToArray());

        public SettingsViewModel() // Only useful at design time.
        {
            audioModel = new DesignerAudioModel();
            userSettings = new DesignerSettings<Core.Configuration.Settings.UserSettings>();
            localAppSettings = new DesignerSettings<LocalAppSettings>();
            Background = Brushes.Black;
            AudioDevices = new BindingList<AudioDevice>(new[] { new AudioDevice(null!, "Default") });
            SelectedAudioDevice = AudioDevices[0];
        }

        public SettingsViewModel(IAudioModel audioModel, Core.Services.Settings.ISettings<Core.Configuration.Settings.UserSettings> userSettings, Core.Services.Settings.ISettings<LocalAppSettings> localAppSettings)
        {
            this.audioModel = audioModel;
            this.userSettings = userSettings;
            this.localAppSettings = localAppSettings;
            Background = Brushes.Transparent;
            AudioDevices = new BindingList<AudioDevice>();
            // Stays null until the first UpdateDeviceList call fills the list and picks a device.
            SelectedAudioDevice = null!;
            
            subscriptions = new System.Reactive.Disposables.CompositeDisposable
            {
                audioModel.WhenUpdated.OfType<AudioInitialized>().ObserveOnSynchronizationContext().Subscribe(_ =>
                {
                    // OfType lets only AudioInitialized events through, so other audio model
                    // updates do not rebuild the list.
                    UpdateDeviceList();
                }),

                userSettings.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ =>
                {
                    // Re-raises change notifications so the view reads these user-settings-backed
                    // getters again after the store is updated.
                    OnPropertyChanged(nameof(AutoStopWhenMuted));
                    OnPropertyChanged(nameof(AutoStopWhenWorkspaceIsLocked));
                    OnPropertyChanged(nameof(AutoResumeOnStart));
                    OnPropertyChanged(nameof(AlwaysOnTop));
                    OnPropertyChanged(nameof(DisableAddFavoriteNotification));
                    OnPropertyChanged(nameof(HideWhenClosed));
                    OnPropertyChanged(nameof(HideWhenMinimized));
                    OnPropertyChanged(nameof(PreventComputerSleep));
                    OnPropertyChanged(nameof(ShowAlbumArt));
                    OnPropertyChanged(nameof(ShowFavoritesOnly));
                    OnPropertyChanged(nameof(ShowLogOnConnect));
                    OnPropertyChanged(nameof(SystemNotificationOnTrackChange));
                    OnPropertyChanged(nameof(AllowAutomaticErrorReports));
                    OnPropertyChanged(nameof(VisualizationFrequency));
                }),

                localAppSettings.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ =>
                {
                    // These properties are backed by local app settings, so they are refreshed
                    // from this stream.
                    OnPropertyChanged(nameof(BufferSize));
                    OnPropertyChanged(nameof(Proxy));
                    OnPropertyChanged(nameof(ProxyEnabled));
                    OnPropertyChanged(nameof(SingleInstance));
                    // The stored OutputDeviceId lives in local app settings, so the selection is
                    // matched against the device list again whenever they change.
                    UpdateDeviceList();
                })
            };
        }

        /// <summary>
        /// Runs the managed cleanup, then tells the GC that no finalizer needs to run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns here, so disposing twice is harmless.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // The null-conditional covers the design-time constructor, which leaves
                // subscriptions null.
                subscriptions?.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// The list is refreshed only when the tab is shown, to catch devices added or removed
        /// while it was hidden. Hiding the tab does nothing.
        /// </summary>
        public void VisibilityChanged(bool visible)
        {
            if (visible)
            {
                UpdateDeviceList();
            }
        }

        public void OnAudioDeviceChanged() // Do not rename.
        {
            // SelectedAudioDevice can be null, for example before the first refresh or after
            // refreshing an empty list. In that case there is no device to switch to.
            if (SelectedAudioDevice == null)
            {
                return;
            }

            audioModel.SwitchOutputDevice(SelectedAudioDevice.Id);
        }

        private void UpdateDeviceList()
        {
            // The list is emptied first so refreshes never pile up duplicates. The new entries
            // come from the audio model's current Devices.
            AudioDevices.Clear();
            AudioDevices.AddRange(audioModel.Devices);
            // Picks the device whose Id matches the stored OutputDeviceId. If none matches, for
            // example because that device was unplugged, it falls back to the first listed device,
            // or none while the list is empty.
            SelectedAudioDevice = AudioDevices.FirstOrDefault(d => d.Id == localAppSettings.Value.OutputDeviceId) ?? AudioDevices.FirstOrDefault();
            // Both notifications are needed: the list changed in place, and SelectedAudioDevice
            // does not notify on its own.
            OnPropertyChanged(nameof(AudioDevices));
            OnPropertyChanged(nameof(SelectedAudioDevice));
        }

        /// <summary>
        /// A frequency of zero means the visualization is off. Any other value is shown with a "
        /// Hz" suffix, so 30 becomes "30 Hz".
        /// </summary>
        private static string FrequencyToString(int frequency) => frequency == 0 ? "Off" : $"{frequency} Hz";
        /// <summary>
        /// Reverses FrequencyToString: "Off" becomes 0, and "30 Hz" has its suffix removed and is
        /// parsed with the invariant culture to 30. Text in any other form, such as "30Hz", leaves
        /// non-digits behind, and int.Parse throws a FormatException.
        /// </summary>
        private static int StringToFrequency(string value) => value == "Off" ? 0 : int.Parse(value.Replace(" Hz", ""), CultureInfo.InvariantCulture);
    }
}
