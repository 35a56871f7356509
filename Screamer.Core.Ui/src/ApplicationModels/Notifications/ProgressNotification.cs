/*
 * A notification that differs from the base only by its type. It passes every value straight to
 * the base record and deconstructs them back in the same order.
 */
namespace Screamer.Core.Ui.ApplicationModels.Notifications;



public record ProgressNotification : Notification
{
    public ProgressNotification(Guid ProviderId, NotificationType NotificationType, string Message)
        : base(ProviderId, NotificationType, Message)
    {
    }



    public void Deconstruct(out Guid ProviderId, out NotificationType NotificationType, out string Message)
    {
        ProviderId = this.ProviderId;
        NotificationType = this.NotificationType;
        Message = this.Message;
    }
}
