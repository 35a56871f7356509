/*
 * Shows the playback log as colored entries in a bound list. It subscribes to a log model's
 * connecting and message streams and moves their callbacks onto the synchronization context. Every
 * connect clears the list. Every message becomes a label plus a brush, then goes in at the top or
 * the bottom depending on the ReverseLogList user setting. Commands clear the list, drop the
 * selection, copy the selected message to the clipboard, or flip the order in both the settings
 * and the current list. The subscriptions stay alive until Dispose.
 */
using Screamer.Core;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Settings;
using Screamer.Core.Ui.ApplicationModels;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.Services.Settings;
using Screamer.Core.Ui.Services.SystemServices;
using Screamer.Ui.Desktop.Assets.Fonts;
using Screamer.Ui.Desktop.Configuration;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace Screamer.Ui.Desktop.Views.Tabs.Log;

public class LogViewModel : ObservableObject, IDisposable, ITabViewModel
{
    private readonly ISystemClipboard systemClipboard;
    /// <summary>
    /// Assigned only outside design mode, so it can stay null; Dispose guards it with a
    /// null-conditional call.
    /// </summary>
    private readonly CompositeDisposable subscriptions;
    private readonly ISettings<UserSettings> userSettings;
    private bool disposed;

    /// <summary>
    /// Plain colors are shared, but each log item gets its own SolidColorBrush created from one of
    /// them.
    /// </summary>
    private readonly Color connectColor = Color.FromRgb(255, 208, 96);
    private readonly Color playingColor = Color.FromRgb(255, 240, 128);
    private readonly Color stoppedColor = Color.FromRgb(240, 128, 32);
    private readonly Color stationColor = Color.FromRgb(255, 255, 255);
    private readonly Color trackColor = Color.FromRgb(224, 224, 224);

    private LogItem? selectedItem;

    public RelayCommand ClearCommand { get; }

    public RelayCommand ClearSelectionCommand { get; }

    public RelayCommand CopySelectionCommand { get; }

    public RelayCommand ReverseOrderCommand { get; }

    public string DisplayName { get; } = "Log";

    public string Icon { get; } = IcoMoon.Menu;

    public Tab Tab { get; } = new Tab(TabType.Log);

    public BindingList<LogItem> Items { get; }

    public LogItem? SelectedItem
    {
        get => selectedItem;

        set
        {
            // Skips notification when the same item is assigned again, unlike a plain setter.
            if (selectedItem != value)
            {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }

    /// <summary>
    /// Designer constructor: chains to the main constructor with designer stubs, then replaces
    /// Items with three sample entries. In design mode the main constructor returns before
    /// subscribing.
    /// </summary>
    public LogViewModel()
        : this(new DesignerLogModel(), new DesignerSystemClipboard(), new DesignerSettings<UserSettings>())
    {
        Items =
        [
            new LogItem("Connecting", "https://test.test.com/", new SolidColorBrush(connectColor)),
            new LogItem("Playing", string.Empty, new SolidColorBrush(playingColor)),
            new LogItem("Track", "Some artist - Awesome track", new SolidColorBrush(trackColor))
        ];
    }

    public LogViewModel(
        ILogModel logModel,
        ISystemClipboard systemClipboard,
        ISettings<UserSettings> userSettings)
    {
        this.systemClipboard = systemClipboard;
        this.userSettings = userSettings;

        Items = [];

        ClearCommand = new RelayCommand(
            () => Items.Clear());

        ClearSelectionCommand = new RelayCommand(
            () => SelectedItem = null);

        CopySelectionCommand = new RelayCommand(
            CopySelection);

        ReverseOrderCommand = new RelayCommand(
            ReverseOrder);

        // Commands are created first so bindings work in the designer; subscribing to live log
        // streams is skipped there.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        subscriptions = new CompositeDisposable(
        [
            logModel.WhenConnecting
                .ObserveOnSynchronizationContext()
                .Subscribe(_ => Items.Clear()),

            logModel.WhenMessage
                .ObserveOnSynchronizationContext()
                .Subscribe(logMessage =>
                {
                    // Message types not listed fall back to the enum name as the label and get a
                    // null brush from the next switch.
                    string itemName = logMessage.MessageType switch
                    {
                        LogMessageType.Connecting => "Connecting",
                        LogMessageType.Aborting => "Aborting",
                        LogMessageType.Stalled => "Stalled",
                        LogMessageType.Resumed => "Resumed",
                        LogMessageType.Stopped => "Stopped",
                        LogMessageType.Connected => "Connected",
                        LogMessageType.Title => "Title",
                        LogMessageType.Track => "Track",
                        LogMessageType.URL => "URL",
                        _ => logMessage.MessageType.ToString()
                    };

                    SolidColorBrush? itemBrush = logMessage.MessageType switch
                    {
                        LogMessageType.Connecting => new SolidColorBrush(connectColor),
                        LogMessageType.Aborting => new SolidColorBrush(stoppedColor),
                        LogMessageType.Stalled => new SolidColorBrush(stoppedColor),
                        LogMessageType.Resumed => new SolidColorBrush(playingColor),
                        LogMessageType.Stopped => new SolidColorBrush(stoppedColor),
                        LogMessageType.Connected => new SolidColorBrush(playingColor),
                        LogMessageType.Title => new SolidColorBrush(stationColor),
                        LogMessageType.Track => new SolidColorBrush(trackColor),
                        LogMessageType.URL => new SolidColorBrush(connectColor),
                        _ => null
                    };

                    LogItem item = new(
                        itemName,
                        logMessage.Message,
                        itemBrush);

                    // The setting is read for each message, so a toggle affects every later
                    // message. When it is on, the newest item sits at index 0.
                    if (userSettings.Value.UserInterface.ReverseLogList)
                    {
                        Items.Insert(0, item);
                    }
                    else
                    {
                        Items.Add(item);
                    }
                })
        ]);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed flag makes repeated Dispose calls do nothing after the first.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            subscriptions?.Dispose();
        }

        disposed = true;
    }

    /// <summary>
    /// Middle click clears the selection. A click on an unselected item only selects it. A double
    /// click on the already selected item copies its message: the first click selects and returns,
    /// then the second arrives with ClickCount 2 and copies.
    /// </summary>
    public void MouseDownOnItem(
        MouseButtonEventArgs eventArgs,
        LogItem item)
    {
        Guard.IsNotNull(eventArgs);

        if (eventArgs.ChangedButton == MouseButton.Middle)
        {
            SelectedItem = null;

            return;
        }

        if (SelectedItem != item)
        {
            SelectedItem = item;

            return;
        }

        if (eventArgs.ClickCount == 2)
        {
            CopySelection();
        }
    }

    private void CopySelection()
    {
        // Passes null when nothing is selected.
        systemClipboard
            .CopyToClipboard(
                SelectedItem?.Message);
    }

    private void ReverseOrder()
    {
        // The setting is toggled only when UserInterface is present. The value inside Modify is
        // read from the current settings, so true becomes false and the reverse.
        if (userSettings.Value.UserInterface is not null)
        {
            userSettings.Modify(values =>
            {
                values.UserInterface.ReverseLogList = !userSettings.Value.UserInterface.ReverseLogList;
            });
        }

        // Runs whether or not the setting changed, so the entries already listed switch to the
        // opposite order.
        Items.ReverseList();
    }
}
