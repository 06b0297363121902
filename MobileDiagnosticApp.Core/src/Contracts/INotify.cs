/*
 * Defines notification ids (a test id and Engine 1 to 4 faults) and calls to send, cancel, request
 * permission and buzz.
 */
namespace MobileDiagnosticApp.Core.Contracts
{
    public enum NotificationId
    {
        Test,
        Eng1Fault,
        Eng2Fault,
        Eng3Fault,
        Eng4Fault
    }

    public interface INotify
    {
        void SendNotification(string title, string message, NotificationId id);

        void CancelNotification(NotificationId id);

        void AskForNotificationPermissions();

        void BuzzPhone();
    }
}
