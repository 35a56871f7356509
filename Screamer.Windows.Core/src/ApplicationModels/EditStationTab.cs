/*
 * A tab record whose type is fixed to EditStation and that carries a Station.
 */
using Screamer.Core.Models;

namespace Screamer.Windows.Core.ApplicationModels
{
	public record EditStationTab(Station Station)
		: Tab(TabType.EditStation);
}
