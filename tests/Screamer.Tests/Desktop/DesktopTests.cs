/*
 * Checks the desktop file log and how command-line options set the minimum log level for each
 * category.
 */
using Microsoft.Extensions.Logging;

namespace Screamer.Tests.Desktop;

public class DesktopTests
{
	[Fact]
	public async Task A_logged_entry_lands_in_the_log_file_of_the_day()
	{
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			host.Get<ILogger<DesktopTests>>().LogWarning("Entry {Number} for the file", 42);
		}

		// Read only after the host is disposed, so the entry has been written out; the file name
		// is the local date, day-month-year with two digits for day and month.
		var log = File.ReadAllText(Path.Combine(contentRoot, $"{DateTime.Now:dd-MM-yyyy}.log"));
		Assert.Contains("Entry 42 for the file", log);
	}

	/// <summary>
	/// The test's logger has a category starting with Screamer, unlike "Other": --debug-logging
	/// enables Trace only for the former, --trace-logging for both.
	/// </summary>
	[Theory]
	[InlineData(new string[0], false, false, false)]
	[InlineData(new[] { "--debug-logging" }, true, true, false)]
	[InlineData(new[] { "--trace-logging" }, true, true, true)]
	public async Task Command_line_options_lower_the_log_level(string[] args, bool debug, bool programTrace, bool otherTrace)
	{
		await using var host = await TestHost.StartAsync(args: args);
		var program = host.Get<ILogger<DesktopTests>>();
		var other = host.Get<ILoggerFactory>().CreateLogger("Other");

		Assert.Equal(debug, other.IsEnabled(LogLevel.Debug));
		Assert.Equal(programTrace, program.IsEnabled(LogLevel.Trace));
		Assert.Equal(otherTrace, other.IsEnabled(LogLevel.Trace));
	}
}
