/*
 * Command carrying the caption, message and severity of a system notification, with Information as
 * the default severity.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Microsoft.Toolkit.Diagnostics;

namespace Screamer.Windows.Core.Messages.Commands;

public class ShowSystemNotification : ICommand
{
	private readonly string _caption;
	private readonly string _message;
	private readonly NotificationType _notificationType;

	public ShowSystemNotification(string caption, string message, NotificationType notificationType = NotificationType.Information)
	{
		Guard.IsNotNullOrWhiteSpace(caption, nameof(caption));
		// The caption needs visible text, but the message only has to be non-null, so an empty
		// message is accepted.
		Guard.IsNotNull(message, nameof(message));

		_caption = caption;
		_message = message;
		_notificationType = notificationType;
	}

	public string Caption => _caption;
	public string Message => _message;
	public NotificationType NotificationType => _notificationType;
}
