/*
 * View model for the welcome tab, with a close command for its own Welcome tab, an import command
 * that calls windowModel.ImportStations, and a toggle for AllowAutomaticErrorReports kept in user
 * settings. The toggle reads directly from userSettings.Value and writes through Modify. A
 * WhenUpdated subscription raises the property change so the view refreshes when the settings
 * update. In design mode the subscription is skipped.
 */
using System;
using System.Reactive.Disposables;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Settings;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Services.Settings;
using Screamer.Windows.Resources.Fonts;

namespace Screamer.Windows.Views.Tabs.Welcome
{
    public class WelcomeViewModel : ObservableObject, IDisposable, ITabViewModel
    {
        private readonly IDisposable disposables;
        private readonly ISettings<UserSettings> userSettings;
        private bool disposed;

        public IAsyncRelayCommand CloseCommand { get; }
        public IAsyncRelayCommand ImportCommand { get; }

        public string DisplayName { get; }
        public string Icon { get; }
        public Tab Tab { get; }

        public bool AllowAutomaticErrorReports
        {
            get => userSettings.Value.Privacy.AllowAutomaticErrorReports;
            // The toolkit's SetProperty overload compares the old and new values and, only if they
            // differ, runs the callback that writes into settings and then raises PropertyChanged.
            set =>
                SetProperty(userSettings.Value.Privacy.AllowAutomaticErrorReports, value, userSettings,
                    (u, n) =>
                    {
                        u.Modify(v => v.Privacy.AllowAutomaticErrorReports = n);
                    });
        }

        /// <summary>
        /// Designer constructor with sample settings in which automatic error reports are allowed.
        /// </summary>
        public WelcomeViewModel()
            : this(
                new DesignerTabModel(),
                new DesignerWindowModel(),
                new DesignerSettings<UserSettings>(new UserSettings() { Privacy = { AllowAutomaticErrorReports = true } }))
        { }

        public WelcomeViewModel(ITabModel tabModel, IWindowModel windowModel, ISettings<UserSettings> userSettings)
        {
            DisplayName = "Welcome";
            Icon = IcoMoon.Heart;
            Tab = new Tab(TabType.Welcome);
            this.userSettings = userSettings;

            CloseCommand = new AsyncRelayCommand(() => tabModel.CloseTab(Tab));
            ImportCommand = new AsyncRelayCommand(() => windowModel.ImportStations());

            if (Configuration.DesignTimeConfiguration.IsInDesignMode)
            {
                return;
            }

            disposables = new CompositeDisposable
            {
                userSettings.WhenUpdated
                            .Subscribe(_ =>
                            {
                                OnPropertyChanged(nameof(AllowAutomaticErrorReports));
                            })
            };
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The subscription is released only when disposing is true; disposables is null if
        /// construction stopped early in design mode.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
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
    }
}
