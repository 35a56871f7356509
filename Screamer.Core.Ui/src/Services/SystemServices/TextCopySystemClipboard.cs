/*
 * Writes text to the system clipboard through the TextCopy library, then dispatches a neutral
 * system notification that repeats the copied text.
 */
using System.Threading.Tasks;

using Screamer.Core.Ui.Messages.Commands;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Services.Dispatcher;

using TextCopy;

namespace Screamer.Core.Ui.Services.SystemServices
{
	public class TextCopySystemClipboard : ISystemClipboard
	{
		#region Constructors

		public TextCopySystemClipboard(IDispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		#endregion

		#region Public Methods

		public async Task CopyToClipboard(string text)
		{
			// Null, empty or whitespace-only text is skipped, with no clipboard write and no
			// notification.
			if (text is not null && !string.IsNullOrWhiteSpace(text))
			{
				await clipboard.SetTextAsync(text);

				// Runs only after SetTextAsync completes.
				await dispatcher.Execute(new ShowSystemNotification("Copied to clipboard.", text, NotificationType.Neutral));
			}
		}

		#endregion

		#region Private Fields

		private readonly IDispatcher dispatcher;
		private readonly Clipboard clipboard = new();

		#endregion
	}
}
