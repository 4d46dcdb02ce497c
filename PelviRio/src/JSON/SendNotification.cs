/*
 * Holds a single integer count of sent notifications, nothing more.
 */
namespace PelviRio.JSON
{
    class SendNotification
    {
        public int notificationsSent { get; set; }
    }
}
