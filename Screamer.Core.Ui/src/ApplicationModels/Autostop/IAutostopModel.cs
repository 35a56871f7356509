/*
 * Contract for arming a stop after a given duration, cancelling it, and reading the scheduled
 * StopAtTime.
 */
using System;

namespace Screamer.Core.Ui.ApplicationModels.Autostop
{
	public interface IAutostopModel
	{
		#region Public Methods

		void CancelAutostop();

		void SetAutostop(TimeSpan duration);

		#endregion

    #region Public Properties

    DateTime StopAtTime { get; }

    #endregion
  }
}
