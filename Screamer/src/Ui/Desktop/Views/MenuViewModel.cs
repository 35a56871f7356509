/*
 * Exposes the desktop menu's commands and checked-state flags as a bindable view model over the
 * application, audio, autostop, stream, tab and window models and a system browser. The
 * constructor wires each command to one model call, so running a menu item just forwards to its
 * model. The boolean properties read live from the models and cache nothing. The constructor
 * instead subscribes to each model's WhenUpdated stream and raises property-changed or can-execute
 * notifications so bindings re-read them. Those subscriptions last until Dispose and are not
 * created at all in design mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Screamer.Core.Configuration;
using Screamer.Core.Services;
using Screamer.Core.Ui.ApplicationModels;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Core.Ui.ApplicationModels.Autostop;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.Exceptions;
using Screamer.Core.Ui.Services.SystemServices;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;
using Screamer.Ui.Desktop.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Screamer.Ui.Desktop.Views
{
    public sealed partial class MenuViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Only these models are kept as fields; the application, autostop, tab and browser
        /// dependencies live on only inside the command lambdas built in the constructor.
        /// </summary>
        private readonly IAudioModel audioModel;
        private readonly IStreamModel streamModel;
        private readonly IWindowModel windowModel;
        private readonly ILogger<MenuViewModel> logger;
        /// <summary>
        /// Holds the three WhenUpdated subscriptions. It stays null when the constructor returns
        /// early in design mode, which is why Dispose uses a null-conditional call.
        /// </summary>
        private readonly CompositeDisposable subscriptions;

        public AsyncRelayCommand AddStationCommand { get; }
        /// <summary>
        /// The parameter is a count of minutes: 30 becomes TimeSpan.FromMinutes(30) passed to
        /// SetAutostop.
        /// </summary>
        public RelayCommand<int> AutostopCommand { get; }
        public AsyncRelayCommand CheckForUpgradesCommand { get; }
        public AsyncRelayCommand CloseTabCommand { get; }
        public RelayCommand DebugErrorHandlingCommand { get; }
        public AsyncRelayCommand ExitCommand { get; }
        public AsyncRelayCommand ExportStationsCommand { get; }
        public AsyncRelayCommand ImportStationsCommand { get; }
        public RelayCommand LeaveFeedbackCommand { get; }
        public AsyncRelayCommand OpenUrlCommand { get; }
        public AsyncRelayCommand PlayRandomCommand { get; }
        public RelayCommand ReadReleaseNotes { get; }
        public AsyncRelayCommand ResetAudioSubsystemCommand { get; }
        public AsyncRelayCommand ResumeCommand { get; }
        public AsyncRelayCommand StopCommand { get; }
        public RelayCommand ToggleAlwaysOnTopCommand { get; }
        public RelayCommand ToggleCompressor { get; }

        public AsyncRelayCommand ShowAboutCommand { get; }
        public AsyncRelayCommand ShowLicensesCommand { get; }
        public AsyncRelayCommand ShowLogCommand { get; }
        public AsyncRelayCommand ShowSettingsCommand { get; }
        public AsyncRelayCommand ShowStationsCommand { get; }
        public AsyncRelayCommand ShowWelcomeCommand { get; }

        public RelayCommand<float> StereoSeparationCommand { get; }
        public AsyncRelayCommand UpdateStationsCommand { get; }

        /// <summary>
        /// Rebuilt from audioModel.DeviceMenuItems on every audio update rather than patched item
        /// by item.
        /// </summary>
        public BindingList<AudioDeviceViewModel> AudioDevices { get; } = new();

        public bool AlwaysOnTop => windowModel.AlwaysOnTop;
        /// <summary>
        /// Passes null to the stream model, the same argument the Resume and Stop commands use.
        /// </summary>
        public bool CanStop => streamModel.CanStop(null);
        public bool CompressorEnabled => audioModel.CompressorEnabled;

        /// <summary>
        /// Five flags, one per menu choice. Each compares the current separation to its fixed value
        /// through MathEx.Equals rather than ==, and all five are re-raised together on every audio
        /// update.
        /// </summary>
        public bool StereoSeparation0 => MathEx.Equals(audioModel.StereoSeparation, 0.00f);
        public bool StereoSeparation25 => MathEx.Equals(audioModel.StereoSeparation, 0.25f);
        public bool StereoSeparation50 => MathEx.Equals(audioModel.StereoSeparation, 0.50f);
        public bool StereoSeparation75 => MathEx.Equals(audioModel.StereoSeparation, 0.75f);
        public bool StereoSeparation100 => MathEx.Equals(audioModel.StereoSeparation, 1.00f);

        /// <summary>
        /// Fills every dependency with a Designer model, a Designer browser and NullLogger, so the
        /// view can be instantiated without arguments.
        /// </summary>
        public MenuViewModel()
            : this(new DesignerApplicationModel(),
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
            this.audioModel = audioModel;
            this.streamModel = streamModel;
            this.windowModel = windowModel;
            this.logger = logger;
            AddStationCommand = new AsyncRelayCommand(() => windowModel.ShowAddStation(null));
            // The can-execute check ignores the minutes argument and mirrors CanStop, so autostop
            // choices are enabled only while something can be stopped. It is re-queried on every
            // stream update.
            AutostopCommand = new RelayCommand<int>(
                minutes => autostopModel.SetAutostop(TimeSpan.FromMinutes(minutes)),
                _ => streamModel.CanStop(null)
            );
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
            // Pairs the action with a can-execute check on the stream model. Without the
            // NotifyCanExecuteChanged calls in the stream subscription, the enabled state would
            // not refresh.
            ResumeCommand = new AsyncRelayCommand(
                () => streamModel.Resume(null),
                () => streamModel.CanResume(null)
            );
            StopCommand = new AsyncRelayCommand(
                () => streamModel.Stop(null),
                () => streamModel.CanStop(null)
            );
            ToggleAlwaysOnTopCommand = new RelayCommand(() => windowModel.ToggleAlwaysOnTop());
            ToggleCompressor = new RelayCommand(() => audioModel.ToggleCompressor());

            // Each Show command builds a new Tab of its type and leaves opening or focusing it to
            // tabModel.ShowTab.
            ShowAboutCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.About)));
            ShowLicensesCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Licenses)));
            ShowLogCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Log)));
            ShowSettingsCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Settings)));
            ShowStationsCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Stations)));
            ShowWelcomeCommand = new AsyncRelayCommand(() => tabModel.ShowTab(new Tab(TabType.Welcome)));

            StereoSeparationCommand = new RelayCommand<float>(separation => audioModel.SetStereoSeparation(separation));
            UpdateStationsCommand = new AsyncRelayCommand(() => applicationModel.UpdateStations(true));

            // All commands above are still built in design mode, but device population and
            // subscriptions are skipped, which leaves subscriptions null.
            if (DesignTimeConfiguration.IsInDesignMode)
                return;
            // Seeds the initial device list; later lists come from the audio subscription below.
            AudioDevices.AddRange(audioModel.DeviceMenuItems.Select(x => new AudioDeviceViewModel(x)));
            // Each WhenUpdated stream passes through ObserveOnSynchronizationContext before its
            // handler raises notifications. The handlers ignore the pushed value and re-read the
            // models.
            subscriptions = new CompositeDisposable(
                audioModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ =>
                {
                    OnPropertyChanged(nameof(CompressorEnabled));
                    OnPropertyChanged(nameof(StereoSeparation0));
                    OnPropertyChanged(nameof(StereoSeparation25));
                    OnPropertyChanged(nameof(StereoSeparation50));
                    OnPropertyChanged(nameof(StereoSeparation75));
                    OnPropertyChanged(nameof(StereoSeparation100));
                    // Clearing before re-adding keeps devices from piling up, since each update
                    // re-projects the full DeviceMenuItems set into new AudioDeviceViewModel
                    // instances.
                    AudioDevices.Clear();
                    AudioDevices.AddRange(audioModel.DeviceMenuItems.Select(x => new AudioDeviceViewModel(x)));
                    // Raised on top of the list's own change events, even though the list instance
                    // itself does not change.
                    OnPropertyChanged(nameof(AudioDevices));
                }),
                streamModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(message =>
                {
                    // CanStop is a plain read-through property, so bindings only see a new value
                    // when this notification fires.
                    OnPropertyChanged(nameof(CanStop));
                    AutostopCommand.NotifyCanExecuteChanged();
                    ResumeCommand.NotifyCanExecuteChanged();
                    StopCommand.NotifyCanExecuteChanged();
                }),
                windowModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(message =>
                {
                    // Window updates only refresh AlwaysOnTop.
                    OnPropertyChanged(nameof(AlwaysOnTop));
                })
            );
        }

        /// <summary>
        /// Releases all three model subscriptions at once; after this, the menu stops tracking
        /// model changes.
        /// </summary>
        public void Dispose()
        {
            subscriptions?.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws and immediately catches a TestException so it travels the LogTestError path,
        /// exercising exception logging without escaping this method.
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
        /// The LoggerMessage attribute source-generates this body. It writes through the class's
        /// logger field at Warning with event id 0 and the fixed message, attaching the exception.
        /// </summary>
        [LoggerMessage(
            EventId = 0,
            Level = LogLevel.Warning,
            Message = "Caught test exception"
        )]
        private partial void LogTestError(Exception exception);
    }
}
