/*
 * Asynchronously places text on the system clipboard.
 */
using System.Threading.Tasks;

namespace Screamer.Core.Ui.Services.SystemServices
{
	public interface ISystemClipboard
	{
		#region Public Methods

		Task CopyToClipboard(string text);

		#endregion
	}
}
