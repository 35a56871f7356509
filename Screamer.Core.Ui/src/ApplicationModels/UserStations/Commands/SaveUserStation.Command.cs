using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.UserStations.Commands
{
  /// <summary>
  /// Dispatcher command marker type for saving a user-defined station. It carries no data.
  /// </summary>
  public partial class SaveUserStation : ICommand
  {
    #region Constructors

    #endregion
  }
}
