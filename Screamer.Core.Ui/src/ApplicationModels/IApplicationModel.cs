/*
 * Asynchronous app-wide actions: upgrade check, shutdown, and a station refresh marked as
 * user-requested or not.
 */
using System.Threading.Tasks;

namespace Screamer.Core.Ui.ApplicationModels
{
	public interface IApplicationModel
	{
		#region Public Methods

		Task CheckForUpgrades();

		Task Shutdown();

		Task UpdateStations(bool requestedByUser);

		#endregion
	}
}
