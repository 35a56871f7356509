/*
 * Notification severity levels and a contract for adding, removing, or clearing notifications by
 * provider id.
 */
using System;
using System.Collections.Generic;

namespace Screamer.Core.Ui.ApplicationModels.Notifications
{
  public enum NotificationType
  {
    Neutral,

    Positive,

    Warning,

    Danger
  }

  public interface INotificationModel
  {
    #region Public Methods

    void AddNotification(Notification notification);

    void ClearNotifications(Guid providerId);

    void RemoveNotification(Notification notification);

    #endregion

    #region Public Properties

    IReadOnlyList<Notification> Notifications { get; }

    /// <summary>
    /// Emits Unit, so subscribers learn only that the list changed and must reread Notifications.
    /// </summary>
    IObservable<global::System.Reactive.Unit> WhenUpdated { get; }

    #endregion
  }
}
