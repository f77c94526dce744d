/*
 * Carries one of two reasons to receivers; the constructor is private, so only the two shared
 * static instances exist, and receivers can check Reason or compare by reference.
 */
namespace VELRENIA.Model.Messages
{
	public class AggreagatorMessage
	{
        public enum MessageReason
        {
			RenewProeperties,
            SourceObjectsChanged
        }

		public static readonly AggreagatorMessage Renew = new AggreagatorMessage(MessageReason.RenewProeperties);

        public static readonly AggreagatorMessage SourceObjectsChanged = new AggreagatorMessage(MessageReason.SourceObjectsChanged);

		public MessageReason Reason { get; private set; }

		private AggreagatorMessage(MessageReason reason)
		{
			Reason = reason;
		}
	}
}
