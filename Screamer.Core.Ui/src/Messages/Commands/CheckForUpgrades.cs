/*
 * A payload-free ICommand message asking for an upgrade check; its type alone carries the request.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;


namespace Screamer.Core.Ui.Messages.Commands
{
    public class CheckForUpgrades : ICommand
    {
        #region Constructors

        public CheckForUpgrades()
        {
            // Intentionally left empty.
        }

        #endregion
    }
}
