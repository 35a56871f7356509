/*
 * Exposes the application's main menu to the view as bindable commands, check-state flags and a
 * device list, with every action forwarded to the injected application, audio, autostop, stream,
 * tab, window and browser models. The constructor builds all commands first and then, outside
 * design mode, fills the device list and subscribes to the update streams of the audio, stream and
 * window models. Those subscriptions re-raise PropertyChanged for the derived flags and refresh
 * the can-execute state of stream-dependent commands. Dispose ends the subscriptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Messages.Events;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Exceptions;
using Screamer.Windows.Core.Services.System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.Configuration;
using Screamer.Core.System;

namespace Screamer.Windows.Views;

public sealed partial class MenuViewModel : ObservableObject, IDisposable
{
    private readonly IAudioModel audioModel;
    private readonly IStreamModel streamModel;
    private readonly IWindowModel windowModel;
    private readonly ILogger<MenuViewModel> logger;
    /// <summary>
    /// Holds the three model subscriptions; stays null when the constructor returns early in design
    /// mode, which is why Dispose uses a null-conditional call.
    /// </summary>
    private readonly IDisposable disposables;

    public IAsyncRelayCommand AddStationCommand { get; }
    public IRelayCommand<int> AutostopCommand { get; }
    public IAsyncRelayCommand CheckForUpgradesCommand { get; }
    public IAsyncRelayCommand CloseTabCommand { get; }
    public IRelayCommand DebugErrorHandlingCommand { get; }
    public IAsyncRelayCommand ExitCommand { get; }
    public IAsyncRelayCommand ExportStationsCommand { get; }
    public IAsyncRelayCommand ImportStationsCommand { get; }
    public IRelayCommand LeaveFeedbackCommand { get; }
    public IAsyncRelayCommand OpenUrlCommand { get; }
    public IAsyncRelayCommand PlayRandomCommand { get; }
    public IRelayCommand ReadReleaseNotes { get; }
    public IAsyncRelayCommand ResetAudioSubsystemCommand { get; }
    public IAsyncRelayCommand ResumeCommand { get; }
    public IAsyncRelayCommand StopCommand { get; }
    public IRelayCommand ToggleAlwaysOnTopCommand { get; }
    public IRelayCommand ToggleCompressor { get; }
    public IAsyncRelayCommand ShowAboutCommand { get; }
    public IAsyncRelayCommand ShowLicensesCommand { get; }
    public IAsyncRelayCommand ShowLogCommand { get; }
    public IAsyncRelayCommand ShowSettingsCommand { get; }
    public IAsyncRelayCommand ShowStationsCommand { get; }
    public IAsyncRelayCommand ShowWelcomeCommand { get; }
    public IRelayCommand<float> StereoSeparationCommand { get; }
    public IAsyncRelayCommand UpdateStationsCommand { get; }

    /// <summary>
    /// Rebuilt wholesale on each audio-model update rather than patched item by item.
    /// </summary>
    public BindingList<AudioDeviceViewModel> AudioDevices { get; }

    /// <summary>
    /// These getters read the models on every access, so they only reach the view when a
    /// PropertyChanged for their name is raised from the subscriptions below.
    /// </summary>
    public bool AlwaysOnTop => windowModel.AlwaysOnTop;
    public bool CanStop => streamModel.CanStop();
    public bool CompressorEnabled => audioModel.CompressorEnabled;
    /// <summary>
    /// Five flags, each comparing the current separation with one fixed value through
    /// MathEx.Equals, so a menu of five choices can check the one matching the model; they are
    /// re-raised together on every audio update.
    /// </summary>
    public bool StereoSeparation0 => MathEx.Equals(audioModel.StereoSeparation, 0.0f);
    public bool StereoSeparation25 => MathEx.Equals(audioModel.StereoSeparation, 0.25f);
    public bool StereoSeparation50 => MathEx.Equals(audioModel.StereoSeparation, 0.5f);
    public bool StereoSeparation75 => MathEx.Equals(audioModel.StereoSeparation, 0.75f);
    public bool StereoSeparation100 => MathEx.Equals(audioModel.StereoSeparation, 1.0f);

    /// <summary>
    /// Lets the XAML designer create the view model by passing Designer models and a no-op
    /// NullLogger into the main constructor.
    /// </summary>
    public MenuViewModel()
        : this(
            new DesignerApplicationModel(),
            new DesignerAudioModel(),
            new DesignerAutostopModel(),
            new DesignerStreamModel(),
            new DesignerTabModel(),
            new DesignerWindowModel(),
            new DesignerSystemBrowser(),
            NullLogger<MenuViewModel>.Instance)
    {
    }

    public MenuViewModel(
        IApplicationModel applicationModel,
        IAudioModel audioModel,
        IAutostopModel autostopModel,
        IStreamModel streamModel,
        ITabModel tabModel,
        IWindowModel windowModel,
        ISystemBrowser systemBrowser,
        ILogger<MenuViewModel> logger)
    {
        AudioDevices = new BindingList<AudioDeviceViewModel>();
        this.audioModel = audioModel;
        this.streamModel = streamModel;
        this.windowModel = windowModel;
        this.logger = logger;

        // Called on every stream-model update; only AutostopCommand, ResumeCommand and StopCommand
        // depend on stream state, so only they are told to re-query CanExecute, alongside the
        // CanStop property.
        void EnableNotifyCanExecuteChanged()
        {
            OnPropertyChanged(nameof(CanStop));
            AutostopCommand.NotifyCanExecuteChanged();
            ResumeCommand.NotifyCanExecuteChanged();
            StopCommand.NotifyCanExecuteChanged();
        }

        AddStationCommand = new AsyncRelayCommand(() => windowModel.ShowAddStation());
        // The menu parameter is a whole number of minutes, e.g. 30 becomes a 30-minute TimeSpan
        // for the autostop model; the parameter is ignored by CanExecute, so autostop is offered
        // only while the stream model reports it can stop.
        AutostopCommand = new RelayCommand<int>(delegate(int minutes) { autostopModel.SetAutostop(TimeSpan.FromMinutes(minutes)); }, (int _) => streamModel.CanStop());
        CheckForUpgradesCommand = new AsyncRelayCommand(() => applicationModel.CheckForUpgrades());
        CloseTabCommand = new AsyncRelayCommand(() => tabModel.CloseActiveTab());
        DebugErrorHandlingCommand = new RelayCommand(DebugErrorHandling);
        ExitCommand = new AsyncRelayCommand(() => applicationModel.Shutdown());
        ExportStationsCommand = new AsyncRelayCommand(() => windowModel.ExportStations());
        ImportStationsCommand = new AsyncRelayCommand(() => windowModel.ImportStations());
        LeaveFeedbackCommand = new RelayCommand(() => systemBrowser.NavigateToUrl(new Uri("https://feedback.example/")));
        OpenUrlCommand = new AsyncRelayCommand(() => windowModel.ShowOpenUrl());
        PlayRandomCommand = new AsyncRelayCommand(() => streamModel.ConnectToRandom());
        ReadReleaseNotes = new RelayCommand(() => systemBrowser.NavigateToUrl(ScreamerVersion.ReleaseNotesAddress));
        ResetAudioSubsystemCommand = new AsyncRelayCommand(() => audioModel.ResetAudioSubsystem());
        // CanExecute is re-evaluated only when EnableNotifyCanExecuteChanged runs after a stream
        // update, so a state change that emits no update leaves the menu item stale.
        ResumeCommand = new AsyncRelayCommand(() => streamModel.Resume(), () => streamModel.CanResume());
        StopCommand = new AsyncRelayCommand(() => streamModel.Stop(), () => streamModel.CanStop());
        ToggleAlwaysOnTopCommand = new RelayCommand(() => windowModel.ToggleAlwaysOnTop());
        ToggleCompressor = new RelayCommand(() => audioModel.ToggleCompressor());
        ShowAboutCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.About)));
        ShowLicensesCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Licenses)));
        ShowLogCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Log)));
        ShowSettingsCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Settings)));
        ShowStationsCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Stations)));
        ShowWelcomeCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Welcome)));
        // The float comes from the menu item's parameter; the flags above reflect it only after
        // the audio model emits an update.
        StereoSeparationCommand = new RelayCommand<float>(delegate(float separation) { audioModel.SetStereoSeparation(separation); });
        UpdateStationsCommand = new AsyncRelayCommand(() => applicationModel.UpdateStations(forceUpdate: true));

        // In design mode the device list stays empty and nothing is subscribed, leaving the
        // disposables field null.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        // Seeds the list once so the menu is populated before the first audio update arrives.
        AudioDevices.AddRange(audioModel.DeviceMenuItems.Select(x => new AudioDeviceViewModel(x)));

        // Each stream is passed through ObserveOnSynchronizationContext before its handler runs,
        // because the handlers raise PropertyChanged and change a BindingList that the view binds
        // to.
        disposables = new CompositeDisposable(
            audioModel.WhenUpdated
                      .ObserveOnSynchronizationContext()
                      .Subscribe(delegate(IEvent _)
                                 {
                                     OnPropertyChanged(nameof(CompressorEnabled));
                                     OnPropertyChanged(nameof(StereoSeparation0));
                                     OnPropertyChanged(nameof(StereoSeparation25));
                                     OnPropertyChanged(nameof(StereoSeparation50));
                                     OnPropertyChanged(nameof(StereoSeparation75));
                                     OnPropertyChanged(nameof(StereoSeparation100));
                                    
                                     // Clears and refills the list on every audio update, even
                                     // when only the compressor or separation changed, so new
                                     // AudioDeviceViewModel instances replace the old ones each
                                     // time.
                                     AudioDevices.Clear();
                                     AudioDevices.AddRange(audioModel.DeviceMenuItems.Select(x => new AudioDeviceViewModel(x)));
                                     // Raised in addition to the list's own change notifications
                                     // so bindings on the property itself are refreshed too.
                                     OnPropertyChanged(nameof(AudioDevices));
                                 }),
            streamModel.WhenUpdated
                       .ObserveOnSynchronizationContext()
                       .Subscribe(_ => EnableNotifyCanExecuteChanged()),
            windowModel.WhenUpdated
                       .ObserveOnSynchronizationContext()
                       .Subscribe(delegate(IEvent _) { OnPropertyChanged(nameof(AlwaysOnTop)); }));
    }

    public void Dispose()
    {
        // Disposing the composite unsubscribes from all three model streams; calling it again is
        // harmless because CompositeDisposable ignores repeat disposal.
        disposables?.Dispose();

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Throws and catches its own TestException so the warning log path can be exercised from the
    /// menu; the exception never leaves this method.
    /// </summary>
    public void DebugErrorHandling()
    {
        try
        {
            throw new TestException("Testing exception logging");
        }
        catch (TestException exception)
        {
            LogTestError(exception);
        }
    }

    /// <summary>
    /// The logging source generator supplies the body of this partial method, writing a Warning
    /// with event id 0 and the exception through the class's logger field.
    /// </summary>
    [LoggerMessage(
       EventId = 0,
       Level = LogLevel.Warning,
       Message = "Caught test exception")]
    private partial void LogTestError(
        Exception exception);
}
