using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model
{
    /// <summary>
    /// The recent conversations, one entry a person, with the totals over all of them.
    /// </summary>
    [DataContract]
    public class RecentMessages
    {
        private ObservableCollection<RecentMessage> _recents;
        [DataMember]
        public ObservableCollection<RecentMessage> Recents { get { return _recents; } set { _recents = value; } }

        private int _totalMessages;
        [DataMember]
        public int TotalMessages { get { return _totalMessages; } set { _totalMessages = value; } }

        private int _totalMessagesNotRead;
        [DataMember]
        public int TotalMessagesNotRead { get { return _totalMessagesNotRead; } set { _totalMessagesNotRead = value; } }

        public RecentMessages()
        {
            Recents = new ObservableCollection<RecentMessage>();
        }

        /// <summary>
        /// Drops the person's entry and takes its counts off the totals.
        /// </summary>
        public void Remove(ulong personId)
        {
            var recent = Recents.FirstOrDefault(r => r.PersonId == personId);
            if (recent == null)
                return;

            TotalMessages -= recent.TotalMessages;
            TotalMessagesNotRead -= recent.TotalMessagesNotRead;
            Recents.Remove(recent);
        }

        /// <summary>
        /// Marks the person's entry as read and takes its not-read count off the total.
        /// </summary>
        public void Read(ulong personId)
        {
            var recent = Recents.FirstOrDefault(r => r.PersonId == personId);
            if (recent == null)
                return;

            TotalMessagesNotRead -= recent.TotalMessagesNotRead;
            recent.TotalMessagesNotRead = 0;
        }
    }
}
