/*
 * Exposes stream and audio state to the control bar: resume and stop visibility, the mute icon and
 * text, and commands that forward to the models. Outside design mode it subscribes to the update
 * streams of both models. On each update it raises property-change and can-execute notifications
 * on the synchronization context. Disposing ends those subscriptions.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Windows.Configuration;
using Screamer.Windows.Resources.Fonts;
using Screamer.Windows.Views.ControlBar.VolumeControl;

namespace Screamer.Windows.Views.ControlBar
{
	public sealed class ControlBarViewModel : ObservableObject, IDisposable
	{
		private readonly IDisposable disposables;
		private readonly IAudioModel audioModel;
		private readonly IStreamModel streamModel;
		private bool disposed;

		/// <summary>
		/// ShowResume and ShowStop both read CanResume, so one is always visible when the other is
		/// not.
		/// </summary>
		public Visibility ShowResume => streamModel.CanResume().ToVisibility();

		public Visibility ShowStop => (!streamModel.CanResume()).ToVisibility();

		public VolumeControlViewModel VolumeControl { get; }

		public IAsyncRelayCommand ResumeCommand { get; }

		public IAsyncRelayCommand StopCommand { get; }

		public IRelayCommand ToggleMuteCommand { get; }

		public string IconMute => audioModel.IsMuted() ? IcoMoon.VolumeMute2 : IcoMoon.VolumeMedium;

		public string TextMute => audioModel.IsMuted() ? "Unmute" : "Mute";

		/// <summary>
		/// The parameterless constructor wires in the designer models.
		/// </summary>
		public ControlBarViewModel()
			: this(new DesignerAudioModel(), new DesignerStreamModel(), new VolumeControlViewModel())
		{
		}

		public ControlBarViewModel(IAudioModel audioModel, IStreamModel streamModel, VolumeControlViewModel volumeControl)
		{
			this.audioModel = audioModel;
			this.streamModel = streamModel;
			VolumeControl = volumeControl;

			// These can-execute predicates are re-queried when the stream subscription below calls
			// NotifyCanExecuteChanged.
			ResumeCommand = new AsyncRelayCommand(() => streamModel.Resume(), () => streamModel.CanResume());
			StopCommand = new AsyncRelayCommand(() => streamModel.Stop(), () => streamModel.CanStop());
			ToggleMuteCommand = new RelayCommand(() => audioModel.ToggleMute());

			// In design mode no subscriptions are made and disposables stays null, which is why
			// Dispose uses a null check.
			if (DesignTimeConfiguration.IsInDesignMode)
			{
				return;
			}

			disposables = new CompositeDisposable(
				streamModel
					.WhenUpdated
					.ObserveOnSynchronizationContext()
					.Subscribe(_ =>
					{
						// Property names are passed as strings, so they must match the property
						// names above exactly.
						OnPropertyChanged("ShowStop");
						OnPropertyChanged("ShowResume");

						ResumeCommand.NotifyCanExecuteChanged();
						StopCommand.NotifyCanExecuteChanged();
					}),
				audioModel
					.WhenUpdated
					.ObserveOnSynchronizationContext()
					.Subscribe(_ =>
					{
						OnPropertyChanged("IconMute");
						OnPropertyChanged("TextMute");
					})
			);
		}

		public void Dispose()
		{
			if (disposed)
			{
				return;
			}

			disposables?.Dispose();
			disposed = true;
		}
	}
}
