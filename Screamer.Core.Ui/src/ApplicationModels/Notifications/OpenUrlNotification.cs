/*
 * A neutral notification that carries only its provider id and an empty message; deconstruction
 * yields just that id.
 */
namespace Screamer.Core.Ui.ApplicationModels.Notifications;



public record OpenUrlNotification : Notification
{
    public OpenUrlNotification(Guid ProviderId)
        : base(ProviderId, NotificationType.Neutral, string.Empty)
    {
    }



    public void Deconstruct(out Guid ProviderId)
    {
        ProviderId = this.ProviderId;
    }
}
