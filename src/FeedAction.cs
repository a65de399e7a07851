/*
 * Defines the action that FeedReceiver puts on every message it dispatches.
 */
namespace Nordetra.ServiceModel.Channels.Feed
{
    public static class FeedAction
    {
        public const string Receive = "http://nordetra.com/pioneer/channels/feed/receive";
    }
}
