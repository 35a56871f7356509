/*
 * Turns left-button clicks, left-button drags and Up/Down keys on the VolumeControl element into
 * volume changes on the injected audio model. For mouse input, the volume comes from the pointer's
 * horizontal position. The constructor creates the mouse subscriptions, and Dispose releases them.
 */
namespace Screamer.Ui.Desktop.Views.ControlBar.VolumeControl
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Screamer.Core.Models.VolumeControl.Commands;
    using Screamer.Core.Ui.ApplicationModels.Audio;
    using Screamer.Ui.Desktop.Configuration;
    
    public partial class VolumeControlView : IDisposable
    {
        private readonly CompositeDisposable subscriptions;
        private readonly IAudioModel audioModel;

        /// <summary>
        /// The parameterless constructor uses a DesignerAudioModel.
        /// </summary>
        public VolumeControlView() : this(new DesignerAudioModel())
        {
        }

        public VolumeControlView(IAudioModel audioModel)
        {
            this.audioModel = audioModel;
            this.InitializeComponent();
            this.Background = System.Windows.Media.Brushes.Transparent;

            // In design mode the method returns before subscribing, which leaves subscriptions
            // null; that is why Dispose uses a null-conditional call.
            if (DesignTimeConfiguration.IsInDesignMode) return;

            // Subscriptions are unsubscribed in Dispose
            this.subscriptions = new CompositeDisposable(
                VolumeControl.WhenMouseLeftButtonDown().ObserveOnSynchronizationContext()
                    .Subscribe(e =>
                    {
                        this.audioModel.SetVolume(this.GetVolumeFromMousePosition());
                        // Marking the click handled keeps it from being processed further up the
                        // element tree.
                        e.EventArgs.Handled = true;
                    }),
                VolumeControl.WhenMouseMove().Where(e => e.EventArgs.LeftButton == MouseButtonState.Pressed).Subscribe(_ =>
                {
                    this.audioModel.SetVolume(this.GetVolumeFromMousePosition());
                })
            );
        }

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (this.disposed) return;
            if (disposing)
            {
                this.subscriptions?.Dispose();
            }

            this.disposed = true;
        }
        
        /// <summary>
        /// The pointer's X offset goes through Limit(0, 100) and is divided by 100, so an X of 50
        /// gives 0.5.
        /// </summary>
        private double GetVolumeFromMousePosition() => Mouse.GetPosition(VolumeControl).X.Limit(0, 100) / 100;

        private void VolumeControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Up raises the volume by ChangeVolume.DefaultDelta and Down lowers it by the same
                // amount; handled keys do not propagate further.
                this.audioModel.ChangeVolume(ChangeVolume.DefaultDelta);
                e.Handled = true;
            }
            if (e.Key == Key.Down)
            {
                this.audioModel.ChangeVolume(-ChangeVolume.DefaultDelta);
                e.Handled = true;
            }
        }
    }
}
