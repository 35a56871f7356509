/*
 * A volume bar that sets the audio model's volume from the mouse's horizontal position on a click
 * or drag, and nudges it with the Up and Down keys. The mouse subscriptions exist only outside
 * design mode and end on Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Models.VolumeControl.Commands;
using Screamer.Windows.Configuration;

namespace Screamer.Windows.Views.ControlBar.VolumeControl
{
	public partial class VolumeControlView : UserControl, IDisposable
	{
		private readonly IDisposable disposables;
		private readonly IAudioModel audioModel;
		private bool disposed;

		public VolumeControlView() : this(new DesignerAudioModel())
		{
		}

		public VolumeControlView(IAudioModel audioModel)
		{
			this.audioModel = audioModel;

			InitializeComponent();

			Background = Brushes.Transparent;

			if (DesignTimeConfiguration.IsInDesignMode)
			{
				return;
			}

			disposables = new CompositeDisposable(
				VolumeControl
					.WhenMouseLeftButtonDown()
					.ObserveOnSynchronizationContext()
					.Subscribe(e =>
					{
						audioModel.SetVolume(GetVolumeFromMousePosition());
						// Marks the press as handled so it does not bubble up to parent elements.
						e.EventArgs.Handled = true;
					}),
				VolumeControl
					.WhenMouseMove()
					.Where(e => e.EventArgs.LeftButton == MouseButtonState.Pressed)
					.Subscribe(_ =>
					{
						audioModel.SetVolume(GetVolumeFromMousePosition());
					})
			);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				disposables?.Dispose();
			}
			disposed = true;
		}

		private double GetVolumeFromMousePosition()
		{
			// Treats the control as 100 units wide: an X of 37 gives 0.37, and positions past
			// either edge are limited to 0 or 1.
			return (Mouse.GetPosition(VolumeControl).X / 100d).Limit(0d, 1d);
		}

		private void VolumeControl_KeyDown(object sender, KeyEventArgs e)
		{
			// Up raises and Down lowers the volume by the same default step.
			if (e.Key == Key.Up)
			{
				audioModel.ChangeVolume(ChangeVolume.DefaultDelta);
				e.Handled = true;
			}
			if (e.Key == Key.Down)
			{
				audioModel.ChangeVolume(-ChangeVolume.DefaultDelta);
				e.Handled = true;
			}
		}
	}
}
