/*
 * Shows the playback log for the Log tab as a list of coloured entries. At runtime it subscribes
 * to the log model: a connecting signal empties the list, and each message becomes a LogItem whose
 * header text and brush depend on its message type. The new item is added on the synchronization
 * context at the top or the bottom, depending on the ReverseLogList user setting. ReverseOrder
 * flips both that setting and the current list, so old and new entries keep one direction.
 * MouseDownOnItem drives selection and copying, and Dispose ends the subscriptions.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Messages.Events;
using Screamer.Core.Services.Settings;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Services.Settings;
using Screamer.Windows.Core.Services.System;
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Guard = Microsoft.Toolkit.Diagnostics.Guard;

namespace Screamer.Windows.Views.Tabs.Log;

public class LogViewModel : ObservableObject, IDisposable, ITabViewModel
{
    private readonly ISystemClipboard systemClipboard;
    /// <summary>
    /// Holds the log model subscriptions; it stays null in design mode, which is why Dispose uses a
    /// null check.
    /// </summary>
    private readonly IDisposable disposables;
    private readonly ISettings<UserSettings> userSettings;
    private bool disposed;
    /// <summary>
    /// Header colours chosen by message type in the handler below; each log item gets a new brush
    /// built from one of these colours.
    /// </summary>
    private readonly Color connectColor = Color.FromRgb(255, 208, 96);
    private readonly Color playingColor = Color.FromRgb(255, 240, 128);
    private readonly Color stoppedColor = Color.FromRgb(240, 128, 32);
    private readonly Color stationColor = Color.FromRgb(255, 255, 255);
    private readonly Color trackColor = Color.FromRgb(224, 224, 224);

    // Commands

    public IRelayCommand ClearCommand { get; }
    public IRelayCommand ClearSelectionCommand { get; }
    public IRelayCommand CopySelectionCommand { get; }
    public IRelayCommand ReverseOrderCommand { get; }

    // Properties

    public string DisplayName { get; } = "Log";
    public string Icon { get; } = Screamer.Windows.Resources.Fonts.IcoMoon.Menu;
    public Core.ApplicationModels.Tab Tab { get; } = new Core.ApplicationModels.Tab(Core.ApplicationModels.TabType.Log);

    public BindingList<LogItem> Items { get; }

    private LogItem? selectedItem;

    public LogItem? SelectedItem
    {
        get => this.selectedItem;
        set
        {
            // Raises a change only when the selection actually changes.
            if (this.selectedItem != value)
            {
                this.selectedItem = value;
                this.OnPropertyChanged(nameof(this.SelectedItem));
            }
        }
    }

    /// <summary>
    /// Chains to the main constructor with designer models to get the commands, then replaces its
    /// empty list with three sample entries.
    /// </summary>
    public LogViewModel() : this(new DesignerLogModel(), new DesignerSystemClipboard(), new DesignerSettings<UserSettings>())
    {
        this.Items = new BindingList<LogItem>
        {
            new LogItem("Connecting", "https://test.test.com/", new SolidColorBrush(this.connectColor), default),
            new LogItem("Playing", string.Empty, new SolidColorBrush(this.playingColor), default),
            new LogItem("Track", "Some artist - Awesome track", new SolidColorBrush(this.trackColor), default),
        };
    }

    public LogViewModel(ILogModel logModel, ISystemClipboard systemClipboard, ISettings<UserSettings> userSettings)
    {
        this.systemClipboard = systemClipboard;
        this.userSettings = userSettings;

        this.Items = new BindingList<LogItem>();

        this.ClearCommand = new RelayCommand(() => this.Items.Clear());
        this.ClearSelectionCommand = new RelayCommand(() => this.SelectedItem = null);
        this.CopySelectionCommand = new RelayCommand(this.CopySelection);
        this.ReverseOrderCommand = new RelayCommand(this.ReverseOrder);

        // In the designer the commands are created but no subscriptions are made, so disposables
        // stays null.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        this.disposables = new CompositeDisposable
        {
            logModel.WhenConnecting
                .ObserveOnSynchronizationContext()
                .Subscribe(_ => this.Items.Clear()),

            logModel.WhenMessage
                .ObserveOnSynchronizationContext()
                .Subscribe(logMessage =>
                {
                    // Known types get a fixed header, with Url shown as URL; any other type falls
                    // back to its enum name.
                    var header = logMessage.MessageType switch
                    {
                        LogMessageType.Connecting => "Connecting",
                        LogMessageType.Aborting => "Aborting",
                        LogMessageType.Stalled => "Stalled",
                        LogMessageType.Resumed => "Resumed",
                        LogMessageType.Stopped => "Stopped",
                        LogMessageType.Connected => "Connected",
                        LogMessageType.Title => "Title",
                        LogMessageType.Track => "Track",
                        LogMessageType.Url => "URL",
                        _ => logMessage.MessageType.ToString(),
                    };

                    // Unknown types get a null brush instead of one of the colours above.
                    var brush = logMessage.MessageType switch
                    {
                        LogMessageType.Connecting => new SolidColorBrush(this.connectColor),
                        LogMessageType.Aborting => new SolidColorBrush(this.stoppedColor),
                        LogMessageType.Stalled => new SolidColorBrush(this.stoppedColor),
                        LogMessageType.Resumed => new SolidColorBrush(this.playingColor),
                        LogMessageType.Stopped => new SolidColorBrush(this.stoppedColor),
                        LogMessageType.Connected => new SolidColorBrush(this.playingColor),
                        LogMessageType.Title => new SolidColorBrush(this.stationColor),
                        LogMessageType.Track => new SolidColorBrush(this.trackColor),
                        LogMessageType.Url => new SolidColorBrush(this.connectColor),
                        _ => null,
                    };

                    var item = new LogItem(header, logMessage.Message, brush, default);

                    // Add to top or bottom based on settings
                    if (userSettings.Value.UserInterface!.ReverseLogList)
                    {
                        this.Items.Insert(0, item);
                    }
                    else
                    {
                        this.Items.Add(item);
                    }
                }),
        };
    }

    // Dispose

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Any call after the first does nothing.
        if (this.disposed)
        {
            return;
        }

        if (disposing)
        {
            this.disposables?.Dispose();
        }

        this.disposed = true;
    }

    // Commands

    public void MouseDownOnItem(MouseButtonEventArgs eventArgs, LogItem item)
    {
        Guard.IsNotNull(eventArgs, nameof(eventArgs));

        // A middle click clears the selection, whichever item was clicked.
        if (eventArgs.ChangedButton == MouseButton.Middle)
        {
            this.SelectedItem = null;
            return;
        }

        // A press on an unselected item only selects it. In a double click on a new item, the
        // first press selects it and the second press, with ClickCount 2, reaches the copy below.
        if (this.SelectedItem != item)
        {
            this.SelectedItem = item;
            return;
        }

        if (eventArgs.ClickCount == 2)
        {
            this.CopySelection();
            return;
        }
    }

    /// <summary>
    /// Copies the selected item's message; with nothing selected, it passes null to the clipboard
    /// service.
    /// </summary>
    private void CopySelection() => this.systemClipboard.CopyToClipboard(this.SelectedItem?.Message);

    private void ReverseOrder()
    {
        // Flips the stored direction so later messages go to the same end as the reversed list; if
        // UserInterface is missing, the setting is left alone but the list is still reversed.
        if (this.userSettings.Value.UserInterface is not null)
        {
            this.userSettings.Modify(values => values.UserInterface.ReverseLogList = !this.userSettings.Value.UserInterface.ReverseLogList);
        }

        this.Items.ReverseList();
    }
}
