/*
 * Logs any exception that reaches the AppDomain at Critical level, by hooking the domain's
 * UnhandledException event when the host starts this service; stopping it does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Screamer.Core.Services.Logging;

[SuppressMessage("ReSharper", "LoggerMessageDefinitionMemberNamesCapitalization")]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public partial class AppDomainExceptionHandler(ILogger<AppDomainExceptionHandler> logger) : IHostedService
{
	public Task StartAsync(CancellationToken cancellationToken)
	{
		AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// The logging body of this partial method is generated from the attribute, and the exception
	/// is attached to the log entry.
	/// </summary>
	[LoggerMessage(
		LogLevel.Critical,
		Message = "Unhandled exception"
	)]
	private partial void UnhandledException(Exception exception);

	private void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs e)
	{
		UnhandledException((Exception)e.ExceptionObject);
	}
}
