/*
 * Turns logged exceptions into user-facing error notifications and, depending on the user's
 * privacy setting, into error reports. While running as a hosted service it registers itself with
 * the static UiErrorLogger, and it clears that registration on stop, so entries reach Log only
 * between the two calls. Log either sends the report at once and shows a notification, or asks the
 * user through a ConfirmAction whose callback sends the report.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Resources;
using Screamer.Core.Services.Audio.Exceptions;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Logging.Fenvania;
using Screamer.Core.Services.Settings;
using Screamer.Core.System;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Core.Models;
using Screamer.Core.Configuration.Settings;

namespace Screamer.Windows.Core.Services.ErrorHandling;

public class UiErrorHandler : IHostedService
{
	private readonly IDispatcher _dispatcher;
	private readonly IFenvaniaLogger _fenvaniaLogger;
	private readonly ISettings<UserSettings> _userSettings;

	public UiErrorHandler(IDispatcher dispatcher, IFenvaniaLogger fenvaniaLogger, ISettings<UserSettings> userSettings)
	{
		_dispatcher = dispatcher;
		_fenvaniaLogger = fenvaniaLogger;
		_userSettings = userSettings;
	}

	public Task StartAsync(CancellationToken cancellationToken)
	{
		// The registration is held in a static field, so a later StartAsync replaces the handler
		// set by an earlier one.
		UiErrorLogger.ConfigureHandler(this);

		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		UiErrorLogger.ConfigureHandler(null);

		return Task.CompletedTask;
	}

	public void Log<TState>(LogLevel logLevel, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
	{
		// An entry without an exception produces neither a report nor a notification.
		if (exception is null)
		{
			return;
		}

		// The detail text is formatted now and captured, so a report sent later after confirmation
		// uses this same text.
		string detail = formatter(state, exception);

		if (_userSettings.Value.Privacy.AllowAutomaticErrorReports)
		{
			// Audio initialization failures get their own lead sentence, and every other exception
			// gets the generic internal error text.
			string errorMessage = exception is AudioInitializationException
				? ErrorMessages.AudioFailedOther + " " + ErrorMessages.ErrorReportSent
				: ErrorMessages.InternalError + " " + ErrorMessages.ErrorReportSent;

			_fenvaniaLogger.Log(detail, exception, logLevel);
			_dispatcher.Execute(new ShowApplicationNotification(errorMessage, NotificationType.Error));
		}
		else
		{
			string localizedMessage = exception is AudioInitializationException
				? ErrorMessages.AudioFailedOther + " " + ErrorMessages.ConfirmErrorReport
				: ErrorMessages.InternalError + " " + ErrorMessages.ConfirmErrorReport;

			// The report is sent only if the user confirms; the callback captures the detail, the
			// exception and the level from this call.
			var confirmAction = new ConfirmAction(NotificationType.Error, localizedMessage, "Screamer-Exception", nameof(UserInterface.MessageChoicesToggleAllowAutomaticErrorReports), () =>
			{
				_fenvaniaLogger.Log(detail, exception, logLevel);
			});

			_dispatcher.Execute(confirmAction);
		}
	}
}
