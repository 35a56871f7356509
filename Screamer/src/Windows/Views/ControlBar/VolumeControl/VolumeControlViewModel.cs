/*
 * Supplies the polygon points that draw the volume wedge. Outside design mode it re-raises Points
 * whenever the audio model reports an update.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Screamer.Core.ApplicationModels;
using Screamer.Windows.Configuration;

namespace Screamer.Windows.Views.ControlBar.VolumeControl
{
	public sealed class VolumeControlViewModel : ObservableObject, IDisposable
	{
		private readonly IDisposable disposables;
		private readonly IAudioModel audioModel;
		private bool disposed;

		/// <summary>
		/// The points are built anew on each read from the current volume.
		/// </summary>
		public PointCollection Points => GetPointCollection(audioModel.GetVolume());

		public VolumeControlViewModel()
				: this(new DesignerAudioModel())
		{
		}

		public VolumeControlViewModel(IAudioModel audioModel)
		{
			this.audioModel = audioModel;

			if (DesignTimeConfiguration.IsInDesignMode)
			{
				return;
			}

			disposables = new CompositeDisposable(
				 audioModel
					.WhenUpdated
					.ObserveOnSynchronizationContext()
					.Subscribe(_ => OnPropertyChanged("Points"))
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

		/// <summary>
		/// A volume of 0.5 gives (0,20), (50,20), (50,7.5) and (0,15): a shape 100 times the volume
		/// wide, with a left edge 5 units tall and a right edge 5 plus 15 times the volume tall.
		/// </summary>
		private static PointCollection GetPointCollection(double volume)
		{
			return
				new PointCollection
				{
					new Point(0, 20),
					new Point(volume * 100, 20),
					new Point(volume * 100, 15 - volume * 15),
					new Point(0, 15)
				};
		}
	}
}
