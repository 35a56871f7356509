/*
 * Tab record for adding a station, equal to another only when both hold the same StreamContext.
 */
using Screamer.Core.Models;

namespace Screamer.Core.Ui.ApplicationModels.Tabs;

public record AddStationTab(StreamContext Context) : Tab(TabType.AddStation);
