/*
 * Implements the window model with fixed values. The title is constant, always-on-top stays false,
 * and the update stream sends no events. Every task-returning action finishes at once with an
 * already completed task and changes nothing.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.ApplicationModels
{
	public class DesignerWindowModel : IWindowModel
	{
		private readonly Boolean alwaysOnTop;
		private readonly String title = "Screamer";
		/// <summary>
		/// Observable.Empty completes as soon as it is subscribed to, so subscribers never receive
		/// an event.
		/// </summary>
		private readonly IObservable<IEvent> whenUpdated = Observable.Empty<IEvent>();

		public DesignerWindowModel()
		{
		}

		public Boolean AlwaysOnTop
			=> this.alwaysOnTop;

		public String Title
			=> this.title;

		public IObservable<IEvent> WhenUpdated
			=> this.whenUpdated;

		public Task CenterWindow()
			=> Task.CompletedTask;

		public Task ExportStations()
			=> Task.CompletedTask;

		public Task FocusSearch()
			=> Task.CompletedTask;

		public Task FocusSearchResults()
			=> Task.CompletedTask;

		public Task ImportStations()
			=> Task.CompletedTask;

		public Task ShowAddStation(StreamContext context = null)
			=> Task.CompletedTask;

		public Task ShowEditStation(Station station = null)
			=> Task.CompletedTask;

		public Task ShowOpenUrl()
			=> Task.CompletedTask;

		/// <summary>
		/// Returns true while AlwaysOnTop keeps reporting false, because nothing here changes the
		/// stored field.
		/// </summary>
		public Boolean ToggleAlwaysOnTop()
			=> true;

		public Task ToggleWindow()
			=> Task.CompletedTask;
	}
}
