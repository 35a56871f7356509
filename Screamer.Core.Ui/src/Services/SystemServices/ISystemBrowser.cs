/*
 * Opens a URL, given as a string or a Uri, in the system browser.
 */
using System;

namespace Screamer.Core.Ui.Services.SystemServices
{
	public interface ISystemBrowser
	{
		#region Public Methods

		void NavigateToUrl(string url);

		void NavigateToUrl(Uri uri);

		#endregion
	}
}
