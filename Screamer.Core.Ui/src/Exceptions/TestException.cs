using System;


namespace Screamer.Core.Ui.Exceptions
{
    /// <summary>
    /// Exceptions of this type are dropped by FenvaniaLogger.Log, so raising one never sends a
    /// report to the remote log.
    /// </summary>
    [Serializable]
    public class TestException : Exception
    {
        #region Constructors

        public TestException()
        {
            // Intentionally left empty.
        }

        public TestException(string message) : base(message)
        {
            // Intentionally left empty.
        }

        public TestException(string message, Exception innerException) : base(message, innerException)
        {
            // Intentionally left empty.
        }

        #endregion
    }
}
