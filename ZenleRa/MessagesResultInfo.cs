using GallaVia.RenviNix.Model;

namespace ZenleRa
{
	// Resultado de uma chamada a função ListMessages
	public class MessagesResultInfo
	{
		/// <summary>
		/// Deleted messages stay null for private conversations.
		/// </summary>
		public ListMessageResultInfo Messages { get; set; }
		public ListMessageResultInfo DeletedMessages { get; set; }
	}
}
