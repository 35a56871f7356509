/*
 * View model for the welcome tab. Its close command asks the tab model to close this tab's own
 * Tab, and its import command hands off to the window model. It exposes the error-report opt-in as
 * a two-way property stored in user settings. Every settings update raises a change notification
 * for that property so the view re-reads it. The parameterless constructor supplies designer
 * models, and in design mode no subscription is made.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Settings.Events;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;
using Screamer.Ui.Desktop.Assets.Fonts;
using Screamer.Ui.Desktop.Configuration;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.Services.Settings;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Screamer.Ui.Desktop.Views.Tabs.Welcome;

public class WelcomeViewModel : ObservableObject, ITabViewModel, IDisposable
{
    private readonly CompositeDisposable subscriptions;
    private readonly ISettings<UserSettings> userSettings;

    private bool disposed;

    public AsyncRelayCommand CloseCommand { get; }
    public AsyncRelayCommand ImportCommand { get; }

    public String DisplayName { get; }

    public String Icon { get; }

    public Tab Tab { get; }

    public Boolean AllowAutomaticErrorReports
    {
        get => userSettings.Value.Privacy.AllowAutomaticErrorReports;
        // SetProperty compares the stored flag with the new value. Only when they differ does it
        // run the static callback, which writes through Modify, and then raise PropertyChanged.
        set => SetProperty(userSettings.Value.Privacy.AllowAutomaticErrorReports, value,
            userSettings,
            static (u, n) => u.Modify(v => v.Privacy.AllowAutomaticErrorReports = n));
    }

    public WelcomeViewModel()
        : this(new DesignerTabModel(), new DesignerWindowModel(), new DesignerSettings<UserSettings>(new() { Privacy = { AllowAutomaticErrorReports = true } }))
    {
    }

    public WelcomeViewModel(ITabModel tabModel, IWindowModel windowModel, ISettings<UserSettings> userSettings)
    {
        DisplayName = "Welcome";
        Icon = IcoMoon.Heart;
        Tab = new(TabType.Welcome);
        this.userSettings = userSettings;

        CloseCommand = new(() => tabModel.CloseTab(Tab));
        ImportCommand = new(() => windowModel.ImportStations());

        // In design mode subscriptions stays null, which is why Dispose uses a null-conditional
        // call.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            return;
        }

        // Any settings update, whatever changed, re-raises this notification so bindings read the
        // current flag.
        subscriptions = new CompositeDisposable
        {
            userSettings.WhenUpdated.Subscribe(_ => OnPropertyChanged(nameof(AllowAutomaticErrorReports))),
        };
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    [SuppressMessage("csharpsquid", "S1066:CodeSmell", Justification = "Pointless.")]
    [SuppressMessage("csharpsquid", "S2953:CodeSmell", Justification = "Pointless.")]
    [SuppressMessage("csharpsquid", "S3971:CodeSmell", Justification = "Pointless.")]
    protected virtual void Dispose(Boolean disposing)
    {
        // The disposed flag turns repeated Dispose calls into no-ops.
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
}
