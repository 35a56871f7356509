/*
 * Shows the current station, track, times, stream state and album art, and exposes the favourite
 * and edit-station commands. Most properties are computed from the models on every read, so an
 * update only has to raise change notifications: model updates trigger a full refresh on the UI
 * synchronization context, album-art updates rebuild the image, and a one-second timer re-raises
 * just the two times.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Ui.ApplicationModels;
using Screamer.Core.Ui.ApplicationModels.Favorites;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using Screamer.Core.Ui.ApplicationModels.UserStations;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;
using Screamer.Ui.Desktop.Assets.Fonts;
using Screamer.Ui.Desktop.Configuration;

namespace Screamer.Ui.Desktop.Views.InformationBar;

/// <summary>
/// What plays: station, track, their times, the stream details and the album art, with the
/// favourite and edit buttons. Refreshed by the stream, album-art, favourite and user-station
/// models, and every second for the times.
/// </summary>
public sealed class InformationBarViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Owns the model subscriptions; null when built in design mode, which is why Dispose uses a
    /// null-conditional call.
    /// </summary>
    private readonly CompositeDisposable subscriptions;
    private readonly IStreamModel streamModel;
    private readonly IAlbumArtModel albumArtModel;
    private readonly IFavoriteModel favoriteModel;
    private readonly IUserStationModel userStationModel;
    private readonly DispatcherTimer timeTimer;
    /// <summary>
    /// Backing field of AlbumArt, the only bound property that stores a value instead of reading a
    /// model.
    /// </summary>
    private ImageSource? albumArt;
    private bool disposed;

    public ImageSource? AlbumArt
    {
        get => albumArt;
        private set => SetProperty(ref albumArt, value);
    }

    public string StationName => streamModel.GetStationName();

    public string StationTime => streamModel.GetStationTime().ToShortString();

    public string TrackName => streamModel.GetTrackName();

    /// <summary>
    /// Empty rather than a time when the stream reports no track name.
    /// </summary>
    public string TrackTime => streamModel.HasTrackName() ? streamModel.GetTrackTime().ToShortString() : string.Empty;

    public string AdditionalInfo => streamModel.GetStateDescription();

    public string FavoriteIcon => favoriteModel.IsFavorite() ? IcoMoon.Heart : IcoMoon.HeartBroken;

    public Visibility ShowToggleFavorite => favoriteModel.CanToggleFavorite().ToVisibility();

    public Visibility ShowEditStation => userStationModel.CanEditStation().ToVisibility();

    public AsyncRelayCommand ToggleFavoriteCommand { get; }

    public AsyncRelayCommand EditStationCommand { get; }

    public InformationBarViewModel()
        : this(new DesignerStreamModel(), new DesignerAlbumArtModel(), new DesignerFavoriteModel(), new DesignerUserStationModel(), new DesignerWindowModel())
    {
    }

    public InformationBarViewModel(IStreamModel streamModel, IAlbumArtModel albumArtModel, IFavoriteModel favoriteModel,
        IUserStationModel userStationModel, IWindowModel windowModel)
    {
        this.streamModel = streamModel;
        this.albumArtModel = albumArtModel;
        this.favoriteModel = favoriteModel;
        this.userStationModel = userStationModel;

        // The can-execute predicates are the same checks as the visibility properties; they are
        // re-queried only when Refresh calls NotifyCanExecuteChanged.
        ToggleFavoriteCommand = new AsyncRelayCommand(() => favoriteModel.ToggleFavorite(), () => favoriteModel.CanToggleFavorite());
        EditStationCommand = new AsyncRelayCommand(() => windowModel.ShowEditStation(), () => userStationModel.CanEditStation());

        // This DispatcherTimer constructor starts the timer at once, ticking at background
        // priority on the current thread's dispatcher, so design mode has to stop it explicitly.
        timeTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_, _) => RefreshTimes(), Dispatcher.CurrentDispatcher);

        // In the designer no subscriptions are made, so subscriptions stays null.
        if (DesignTimeConfiguration.IsInDesignMode)
        {
            timeTimer.Stop();
            return;
        }

        subscriptions = new CompositeDisposable
        {
            streamModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ => Refresh()),
            favoriteModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ => Refresh()),
            userStationModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(_ => Refresh()),
            albumArtModel.WhenUpdated.ObserveOnSynchronizationContext().SubscribeAsync(_ => RefreshAlbumArt()),
        };
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        timeTimer.Stop();
        subscriptions?.Dispose();
        disposed = true;
    }

    /// <summary>
    /// An empty property name tells WPF that every property changed, so all bindings reread the
    /// models; the commands are then told to re-query whether they can run.
    /// </summary>
    private void Refresh()
    {
        OnPropertyChanged(string.Empty);
        ToggleFavoriteCommand.NotifyCanExecuteChanged();
        EditStationCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Only the times move on their own between model updates, so the per-second tick raises just
    /// these two.
    /// </summary>
    private void RefreshTimes()
    {
        OnPropertyChanged(nameof(StationTime));
        OnPropertyChanged(nameof(TrackTime));
    }

    private async Task RefreshAlbumArt()
    {
        // When album art is switched off, or the model returns no image, AlbumArt becomes null and
        // the previous image is cleared.
        var image = albumArtModel.ShowAlbumArt ? await albumArtModel.GetAlbumArt() : null;
        AlbumArt = image is null ? null : ToImageSource(image.Content);
    }

    private static ImageSource ToImageSource(ReadOnlyMemory<byte> content)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad decodes the whole stream during EndInit, so the bitmap no longer depends on the
        // MemoryStream afterwards.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = new MemoryStream(content.ToArray());
        bitmap.EndInit();
        // Freezing makes the image immutable, which lets WPF use it from any thread.
        bitmap.Freeze();
        return bitmap;
    }
}
