/*
 * An IEvent message reporting a window's new state as a nullable nested State value, set once in
 * the constructor and read back unchanged.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;


namespace Screamer.Core.Ui.Messages.Events
{
    public class WindowStateChanged : IEvent
    {
        #region Fields

        private readonly State? _windowState;

        #endregion

        #region Properties

        public State? WindowState
        {
            get
            {
                return _windowState;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Null is accepted and stored as is, so consumers must handle a missing state.
        /// </summary>
        public WindowStateChanged(State? windowState)
        {
            _windowState = windowState;
        }

        #endregion

        #region Types

        public enum State
        {
            Normal,
            Minimized,
            Maximized
        }

        #endregion
    }
}
