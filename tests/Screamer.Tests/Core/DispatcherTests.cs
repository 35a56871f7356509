/*
 * Checks that the dispatcher sends a command to its one handler and an event to every observer,
 * using handlers registered in a full test host. Recorder handles both the command and the event,
 * SecondObserver only the event, and each counts the messages it gets.
 */
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Tests.Core;

public class DispatcherTests
{
	[Fact]
	public async Task A_command_reaches_its_handler_and_an_event_every_observer()
	{
		await using var host = await TestHost.StartAsync(services: s =>
		{
			// Counts are read from instances resolved by concrete type, so the test passes only if
			// the dispatcher reached these same singletons through their interfaces.
			s.AddSingletonWithInterfaces(typeof(Recorder));
			s.AddSingletonWithInterfaces(typeof(SecondObserver));
		});
		var dispatcher = host.Get<IDispatcher>();

		await dispatcher.Execute(new Ping());
		await dispatcher.Publish(new Pinged());

		var recorder = host.Get<Recorder>();
		Assert.Equal(1, recorder.Commands);
		Assert.Equal(1, recorder.Events);
		Assert.Equal(1, host.Get<SecondObserver>().Events);
	}

	public sealed class Recorder : IExecute<Ping>, IObserve<Pinged>
	{
		public int Commands { get; private set; }
		public int Events { get; private set; }

		public Task Handle(Ping message)
		{
			Commands++;
			return Task.CompletedTask;
		}

		public Task Handle(Pinged message)
		{
			Events++;
			return Task.CompletedTask;
		}
	}

	public sealed class SecondObserver : IObserve<Pinged>
	{
		public int Events { get; private set; }

		public Task Handle(Pinged message)
		{
			Events++;
			return Task.CompletedTask;
		}
	}

	public sealed class Ping : ICommand
	{
	}

	public sealed class Pinged : IEvent
	{
	}
}
