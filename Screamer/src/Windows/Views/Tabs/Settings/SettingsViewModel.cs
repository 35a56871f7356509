/*
 * A settings tab view model that exposes user settings and local app settings as bindable
 * properties. Each getter reads the store's current Value, and each setter writes back through the
 * store's Modify. The runtime constructor subscribes to update streams from the audio model and
 * both settings stores and turns them into property change notifications. The output device list
 * is rebuilt when audio initializes, when local settings change and when the tab becomes visible.
 * OnAudioDeviceChanged forwards the selected device to the audio model, and Dispose releases the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Configuration.Settings.User;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Audio.Events;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Settings.Events;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Configuration.Settings;
using Screamer.Windows.Core.Services.Settings;
using Screamer.Windows.Resources.Fonts;

namespace Screamer.Windows.Views.Tabs.Settings
{
public class SettingsViewModel : ObservableObject, IDisposable, ITabViewModelWithEvents
{
  private bool disposed;
  /// <summary>
  /// Holds the three stream subscriptions. It stays null when the parameterless constructor is
  /// used, which is why Dispose uses a null-conditional call.
  /// </summary>
  private readonly IDisposable disposables;
  private readonly IAudioModel audioModel;
  private readonly ISettings<UserSettings> userSettings;
  private readonly ISettings<LocalAppSettings> localAppSettings;

  public Brush Background { get; set; }

  public BindingList<AudioDevice> AudioDevices { get; }

  public AudioDevice SelectedAudioDevice { get; set; }

  public bool AutoStopWhenMuted
  {
    get => userSettings.Value.Playback.AutoStopWhenMuted;
    // The toolkit's SetProperty compares the old and new values with the default equality
    // comparer. If they are equal it returns without calling the callback. Otherwise it calls
    // Modify on the store and raises PropertyChanged for the calling property. The other
    // settings-backed setters below follow this same pattern.
    set => SetProperty(
      userSettings.Value.Playback.AutoStopWhenMuted, value, userSettings,
      (u, n) => u.Modify(v => v.Playback.AutoStopWhenMuted = n)
    );
  }

  public bool AutoStopWhenWorkspaceIsLocked
  {
    get => userSettings.Value.Playback.AutoStopWhenWorkspaceIsLocked;
    set => SetProperty(
      userSettings.Value.Playback.AutoStopWhenWorkspaceIsLocked, value, userSettings,
      (u, n) => u.Modify(v => v.Playback.AutoStopWhenWorkspaceIsLocked = n)
    );
  }

  public bool AutoResumeOnStart
  {
    get => userSettings.Value.Playback.AutoResumeOnStart;
    set => SetProperty(
      userSettings.Value.Playback.AutoResumeOnStart, value, userSettings,
      (u, n) => u.Modify(v => v.Playback.AutoResumeOnStart = n)
    );
  }

  public int BufferSize
  {
    get => localAppSettings.Value.Network.BufferSize;
    // BufferSize, Proxy, ProxyEnabled and SingleInstance live in localAppSettings, so their change
    // notifications come from that store's stream rather than the user settings stream.
    set => SetProperty(
      localAppSettings.Value.Network.BufferSize, value, localAppSettings,
      (u, n) => u.Modify(v => v.Network.BufferSize = n)
    );
  }

  public bool DisableAddFavoriteNotification
  {
    get => userSettings.Value.UserInterface.DisableAddFavoriteNotification;
    set => SetProperty(
      userSettings.Value.UserInterface.DisableAddFavoriteNotification, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.DisableAddFavoriteNotification = n)
    );
  }

  public string Proxy
  {
    get => localAppSettings.Value.Network.Proxy;
    set => SetProperty(
      localAppSettings.Value.Network.Proxy, value, localAppSettings,
      (u, n) => u.Modify(v => v.Network.Proxy = n)
    );
  }

  public bool ProxyEnabled
  {
    get => localAppSettings.Value.Network.ProxyEnabled;
    set => SetProperty(
      localAppSettings.Value.Network.ProxyEnabled, value, localAppSettings,
      (u, n) => u.Modify(v => v.Network.ProxyEnabled = n)
    );
  }

  public bool AlwaysOnTop
  {
    get => userSettings.Value.UserInterface.AlwaysOnTop;
    set => SetProperty(
      userSettings.Value.UserInterface.AlwaysOnTop, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.AlwaysOnTop = n)
    );
  }

  public bool HideWhenClosed
  {
    get => userSettings.Value.UserInterface.HideWhenClosed;
    set => SetProperty(
      userSettings.Value.UserInterface.HideWhenClosed, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.HideWhenClosed = n)
    );
  }

  public bool HideWhenMinimized
  {
    get => userSettings.Value.UserInterface.HideWhenMinimized;
    set => SetProperty(
      userSettings.Value.UserInterface.HideWhenMinimized, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.HideWhenMinimized = n)
    );
  }

  public bool PreventComputerSleep
  {
    get => userSettings.Value.Playback.PreventComputerSleep;
    set => SetProperty(
      userSettings.Value.Playback.PreventComputerSleep, value, userSettings,
      (u, n) => u.Modify(v => v.Playback.PreventComputerSleep = n)
    );
  }

  public bool ShowAlbumArt
  {
    get => userSettings.Value.UserInterface.ShowAlbumArt;
    set => SetProperty(
      userSettings.Value.UserInterface.ShowAlbumArt, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.ShowAlbumArt = n)
    );
  }

  public bool ShowFavoritesOnly
  {
    get => userSettings.Value.UserInterface.ShowFavoritesOnly;
    set => SetProperty(
      userSettings.Value.UserInterface.ShowFavoritesOnly, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.ShowFavoritesOnly = n)
    );
  }

  public bool ShowLogOnConnect
  {
    get => userSettings.Value.UserInterface.ShowLogOnConnect;
    set => SetProperty(
      userSettings.Value.UserInterface.ShowLogOnConnect, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.ShowLogOnConnect = n)
    );
  }

  public bool ShowStationsOnStartup
  {
    get => userSettings.Value.UserInterface.ShowStationsOnStartup;
    set => SetProperty(
      userSettings.Value.UserInterface.ShowStationsOnStartup, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.ShowStationsOnStartup = n)
    );
  }

  /// <summary>
  /// SingleInstance sits directly on LocalAppSettings rather than under a Network or UserInterface
  /// section.
  /// </summary>
  public bool SingleInstance
  {
    get => localAppSettings.Value.SingleInstance;
    set => SetProperty(
      localAppSettings.Value.SingleInstance, value, localAppSettings,
      (u, n) => u.Modify(v => v.SingleInstance = n)
    );
  }

  public bool SystemNotificationOnTrackChange
  {
    get => userSettings.Value.UserInterface.SystemNotificationOnTrackChange;
    set => SetProperty(
      userSettings.Value.UserInterface.SystemNotificationOnTrackChange, value, userSettings,
      (u, n) => u.Modify(v => v.UserInterface.SystemNotificationOnTrackChange = n)
    );
  }

  public bool AllowAutomaticErrorReports
  {
    get => userSettings.Value.Privacy.AllowAutomaticErrorReports;
    set => SetProperty(
      userSettings.Value.Privacy.AllowAutomaticErrorReports, value, userSettings,
      (u, n) => u.Modify(v => v.Privacy.AllowAutomaticErrorReports = n)
    );
  }

  /// <summary>
  /// This runs as a field initializer, so both constructors get the list. The integer frequencies
  /// become display strings, for example 0 becomes "Off" and 60 becomes "60 Hz".
  /// </summary>
  public BindingList<string> VisualizationFrequencies { get; } = new BindingList<string>(
    UserInterfaceSettings.VisualizationFrequencies.Select(FrequencyToString).ToArray()
  );

  public string VisualizationFrequency
  {
    get => FrequencyToString(userSettings.Value.UserInterface.VisualizationFrequency);
    // The incoming string is converted back to an int before comparison, so equality is checked on
    // the numeric value. A string that is neither "Off" nor a number followed by " Hz" makes
    // int.Parse throw.
    set => SetProperty(
      userSettings.Value.UserInterface.VisualizationFrequency, StringToFrequency(value), userSettings,
      (u, n) => u.Modify(v => v.UserInterface.VisualizationFrequency = n)
    );
  }

  public string DisplayName { get; } = "Settings";

  public string Icon { get; } = IcoMoon.Cog;

  public Tab Tab { get; } = new Tab(TabType.Settings);

  public SettingsViewModel()
  {
    audioModel = new DesignerAudioModel();
    userSettings = new DesignerSettings<UserSettings>();
    localAppSettings = new DesignerSettings<LocalAppSettings>();
    Background = Brushes.Black;
    AudioDevices = new BindingList<AudioDevice>(new[]
    {
      new AudioDevice(null, "Default")
    });
    SelectedAudioDevice = AudioDevices[0];
  }

  public SettingsViewModel(IAudioModel audioModel, ISettings<UserSettings> userSettings, ISettings<LocalAppSettings> localAppSettings)
  {
    this.audioModel = audioModel;
    this.userSettings = userSettings;
    this.localAppSettings = localAppSettings;
    Background = Brushes.Transparent;
    AudioDevices = new BindingList<AudioDevice>();
    // The selection stays null until UpdateDeviceList first runs, and OnAudioDeviceChanged checks
    // for that.
    SelectedAudioDevice = null!;

    // Every handler goes through ObserveOnSynchronizationContext before it touches the bound
    // collection or raises notifications. Device list refreshes wait for an AudioInitialized
    // event, because other audio updates are filtered out by OfType.
    disposables = new CompositeDisposable
    {
      audioModel.WhenUpdated
        .OfType<AudioInitialized>()
        .ObserveOnSynchronizationContext()
        .Subscribe(_ => UpdateDeviceList()),
      userSettings.WhenUpdated
        .ObserveOnSynchronizationContext()
        .Subscribe(_ =>
        {
          // The update event does not say which setting changed, so every property backed by user
          // settings is re-announced and bindings re-read their getters.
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
      localAppSettings.WhenUpdated
        .ObserveOnSynchronizationContext()
        .Subscribe(_ =>
        {
          OnPropertyChanged(nameof(BufferSize));
          OnPropertyChanged(nameof(Proxy));
          OnPropertyChanged(nameof(ProxyEnabled));
          OnPropertyChanged(nameof(SingleInstance));
          // The selected output device is matched against OutputDeviceId in local app settings, so
          // a change there re-runs the list and selection logic.
          UpdateDeviceList();
        })
    };
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    // The flag makes a second Dispose call a no-op, so the composite is disposed at most once.
    if (disposed)
    {
      return;
    }

    if (disposing)
    {
      disposables?.Dispose();
    }

    disposed = true;
  }

  public void VisibilityChanged(bool visible)
  {
    // The list is refreshed every time the tab is shown, which picks up devices added or removed
    // while it was hidden. Hiding the tab does nothing.
    if (visible)
    {
      UpdateDeviceList();
    }
  }

  public void OnAudioDeviceChanged()
  {
    if (SelectedAudioDevice is null)
    {
      return;
    }

    // Only the device Id is passed on. The design-time Default entry has a null Id.
    audioModel.SwitchOutputDevice(SelectedAudioDevice.Id);
  }

  private void UpdateDeviceList()
  {
    // The list is cleared and refilled in place rather than replaced, because AudioDevices is a
    // get-only property that bindings hold onto.
    AudioDevices.Clear();
    AudioDevices.AddRange(audioModel.Devices);

    // This selects the device whose Id equals the stored OutputDeviceId. For example, if the
    // stored Id belongs to a device that is no longer listed, nothing matches and the first entry
    // is used.
    SelectedAudioDevice = AudioDevices.FirstOrDefault(d => d.Id == localAppSettings.Value.OutputDeviceId) ?? AudioDevices[0];

    // SelectedAudioDevice is a plain auto-property that raises nothing when set, so both
    // notifications are raised here explicitly.
    OnPropertyChanged(nameof(AudioDevices));
    OnPropertyChanged(nameof(SelectedAudioDevice));
  }

  private static string FrequencyToString(int frequency)
  {
    // Zero is shown as "Off" and any other value as the number plus " Hz", for example 120 becomes
    // "120 Hz".
    return frequency == 0 ? "Off" : $"{frequency} Hz";
  }

  private static int StringToFrequency(string value)
  {
    // This is the inverse of FrequencyToString. "Off" maps to 0, and "120 Hz" has " Hz" stripped
    // to "120" and parses to 120. Invariant culture keeps parsing independent of the user's
    // locale.
    return value == "Off" ? 0 : int.Parse(value.Replace(" Hz", ""), CultureInfo.InvariantCulture);
  }
}
}
