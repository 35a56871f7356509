/*
 * Tab record for editing a station, compared by value including Station.
 */
using Screamer.Core.Models;

namespace Screamer.Core.Ui.ApplicationModels.Tabs;

public record EditStationTab(Station Station) : Tab(TabType.EditStation);
