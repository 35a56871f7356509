/*
 * Command asking for an in-app notification with a message and a severity, which is Information
 * when none is given.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Microsoft.Toolkit.Diagnostics;

namespace Screamer.Windows.Core.Messages.Commands;

public class ShowApplicationNotification : ICommand
{
	private readonly string _message;
	private readonly NotificationType _notificationType;

	/// <summary>
	/// The message must contain some non-whitespace text, or the guard throws before any field is
	/// set.
	/// </summary>
	public ShowApplicationNotification(string message, NotificationType notificationType = NotificationType.Information)
	{
		Guard.IsNotNullOrWhiteSpace(message, nameof(message));

		_message = message;
		_notificationType = notificationType;
	}

	public string Message => _message;
	public NotificationType NotificationType => _notificationType;
}
