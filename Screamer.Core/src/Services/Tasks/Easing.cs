namespace Screamer.Core.Services.Tasks;

/// <summary>
/// Moves a value smoothly from one number to another over a time.
/// </summary>
public static class Easing
{
	private const int StepMilliseconds = 20;

	/// <summary>
	/// Calls update with values easing from <paramref name="from"/> to <paramref name="to"/> over
	/// <paramref name="duration"/> milliseconds; the last call is always with <paramref name="to"/>.
	/// </summary>
	public static async Task SlideValueAsync(double from, double to, int duration, Action<double> update)
	{
		int steps = Math.Max(1, duration / StepMilliseconds);
		for (int step = 1; step < steps; step++)
		{
			double progress = (double)step / steps;
			// Ease out: fast at first, slowing down towards the target.
			double eased = 1 - Math.Pow(1 - progress, 2);
			update(from + (to - from) * eased);
			await Task.Delay(StepMilliseconds).ConfigureAwait(false);
		}

		update(to);
	}
}
