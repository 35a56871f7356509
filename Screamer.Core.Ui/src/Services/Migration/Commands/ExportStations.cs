/*
 * An immutable ICommand naming the file that station data should be exported to.
 */
using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;


namespace Screamer.Core.Ui.Services.Migration.Commands
{
    public class ExportStations : ICommand
    {
        #region Fields

        private readonly string _filePath;

        #endregion

        #region Properties

        public string FilePath
        {
            get
            {
                return _filePath;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Null, empty or whitespace-only paths make Guard throw, so FilePath always holds at least
        /// one non-whitespace character.
        /// </summary>
        public ExportStations(string filePath)
        {
            Guard.IsNotNullOrWhiteSpace(filePath, nameof(filePath));

            _filePath = filePath;
        }

        #endregion
    }
}
