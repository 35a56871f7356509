/*
 * Dispatcher commands for playback. The empty classes carry no data and are told apart only by
 * type, while the connect commands each hold a required target.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Ui.ApplicationModels.Favorites.Events;
using System;

namespace Screamer.Core.Ui.ApplicationModels.Streaming.Commands;

public class ResumePlayback : ICommand
{
}

public class StopAll : ICommand
{
}

public class ConnectToStation : ICommand
{
    private readonly Station station;

    /// <summary>
    /// Guard.IsNotNull throws on null, so Station is never null once constructed.
    /// </summary>
    public ConnectToStation(Station station)
    {
        Guard.IsNotNull(station);

        this.station = station;
    }

    public Station Station
        => this.station;
}

public class ConnectToUrl : ICommand
{
    private readonly Uri url;

    /// <summary>
    /// Same guard as ConnectToStation, so Url is never null.
    /// </summary>
    public ConnectToUrl(Uri url)
    {
        Guard.IsNotNull(url);

        this.url = url;
    }

    public Uri Url
        => this.url;
}

public class ConnectToRandom : ICommand
{
}
