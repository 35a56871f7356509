/*
 * Lets the user type a stream URL and open it. Each Url assignment validates the property against
 * its attributes and re-evaluates whether OpenCommand can run; ErrorsChanged triggers the same
 * re-check. Opening by the command or by the Return key needs the text to parse as an absolute URI
 * that passes CanConnectTo; it then dismisses the notification and asks the stream model to
 * connect. Escape only dismisses.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Models;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using Screamer.Core.Validation;

namespace Screamer.Ui.Desktop.Views.NotificationBar.Notifications
{
    public class OpenUrlViewModel : NotificationObject
    {
        private readonly IStreamModel streamModel;
        /// <summary>
        /// Starts as an empty string, not null, so validation and Uri.TryCreate always get a
        /// string.
        /// </summary>
        private string url = string.Empty;

        public OpenUrlViewModel()
            : this(new DesignerNotificationModel(), new DesignerStreamModel(), new OpenUrlNotification(Guid.NewGuid()))
        {
            this.Url = "https://www.friskyradio.com/frisky.m3u";
        }

        public OpenUrlViewModel(INotificationModel notificationModel, IStreamModel streamModel, OpenUrlNotification notification)
            : base(notificationModel, notification)
        {
            this.streamModel = streamModel;
            // The command can run only while StreamUrlAttribute.ValidUrl accepts the current text.
            this.OpenCommand = new AsyncRelayCommand(this.Open, () => StreamUrlAttribute.ValidUrl(this.Url));

            this.ErrorsChanged += (_, _) =>
            {
                this.OpenCommand.NotifyCanExecuteChanged();
            };
        }

        public AsyncRelayCommand OpenCommand { get; }

        [Required(AllowEmptyStrings = false)]
        [StreamUrl]
        public string Url { get => this.url; set { this.SetProperty(ref this.url, value, true); this.OpenCommand.NotifyCanExecuteChanged(); } }

        /// <summary>
        /// Dismisses before connecting and returns the connect task, so AsyncRelayCommand tracks
        /// it. Text that fails the checks yields a completed task and has no effect.
        /// </summary>
        private Task Open()
        {
            if (Uri.TryCreate(this.Url, UriKind.Absolute, out var uri) && uri.CanConnectTo())
            {
                this.Dismiss();
                return this.streamModel.ConnectToUrl(uri);
            }

            return Task.CompletedTask;
        }

        public void PreviewKeyDown(KeyEventArgs eventArgs)
        {
            Guard.IsNotNull(eventArgs, nameof(eventArgs));

            // Uses the same checks as Open, but connects before dismissing and does not await the
            // returned task.
            if (eventArgs.Key == Key.Return && Uri.TryCreate(this.Url, UriKind.Absolute, out var uri) && uri.CanConnectTo())
            {
                this.streamModel.ConnectToUrl(uri);
                this.Dismiss();
            }

            // A separate if, not an else: Return and Escape are handled independently.
            if (eventArgs.Key == Key.Escape)
            {
                this.Dismiss();
            }
        }
    }
}
