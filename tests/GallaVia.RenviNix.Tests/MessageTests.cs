/*
 * Runs the message calls end to end against the service that Service starts, with two freshly
 * registered users per test. It covers posting, delivery status, typing notices, private marks,
 * deletion, blocking, recent conversations and file transfer. Each test posts as one user and then
 * reads back as either user, mostly through the Conversation helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Exceptions;
using GallaVia.RenviNix.Model;
using Xunit;

namespace GallaVia.RenviNix.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own pair of users and
        /// sees no messages left over from other tests.
        /// </summary>
        private readonly User alice = Service.NewUser();
        private readonly User bob = Service.NewUser();

        /// <summary>
        /// These are person ids, which the calls take as the other side of a conversation, while
        /// the User objects provide the caller's SecurityData.
        /// </summary>
        private ulong Alice { get { return alice.SecurityData.PersonId; } }
        private ulong Bob { get { return bob.SecurityData.PersonId; } }

        /// <summary>
        /// Lists from DateTime.MinValue so that the whole conversation is returned. Calling it as
        /// the recipient also changes the sender's view, which the status test relies on.
        /// </summary>
        private List<Message> Conversation(User reader, ulong other)
        {
            return ListMessages.List(reader.SecurityData, other, DateTime.MinValue, false).Messages.ToList();
        }

        [Fact]
        public void PostedMessageReachesTheRecipient()
        {
            var sent = PostMessage.Post(alice.SecurityData, Bob, "Hola & adiós", ContactType.Person);

            var result = ListMessages.List(bob.SecurityData, Alice, DateTime.MinValue, false);

            var received = Assert.Single(result.Messages);
            Assert.Equal(sent.Id, received.Id);
            Assert.Equal("Hola & adiós", received.Text);
            Assert.Equal(Alice, received.From);
            Assert.Equal(Bob, received.To);
            // A successful listing is expected to return a search time, so a later call can use it
            // as its starting point.
            Assert.NotEqual(DateTime.MinValue, result.LastSearch);
        }

        [Fact]
        public void MessageIsPushedWhenFetchedAndReadWhenMarked()
        {
            // Status moves from Sent, to Pushed once Bob has fetched the conversation, to Read
            // once Bob marks Alice's messages read. Each step is checked from Alice's side.
            var sent = PostMessage.Post(alice.SecurityData, Bob, "¿Qué tal?", ContactType.Person);
            Assert.Equal(MessageStatusType.Sent, Conversation(alice, Bob).Single().Status);

            Conversation(bob, Alice);
            Assert.Equal(MessageStatusType.Pushed, Conversation(alice, Bob).Single().Status);

            SetReadMessage.SetRead(bob.SecurityData, Alice);
            Assert.Equal(MessageStatusType.Read, Conversation(alice, Bob).Single(m => m.Id == sent.Id).Status);
        }

        [Fact]
        public void TypingNoticeFollowsTheMessagesUntilItEnds()
        {
            var sent = PostMessage.Post(alice.SecurityData, Bob, "Hola", ContactType.Person);

            // While Bob's typing notice is open it appears as the last entry of Alice's
            // conversation. Passing true closes it, after which no entry carries the flag.
            UserIsTyping.IsTyping(bob.SecurityData, Alice, sent.Id);
            Assert.True(Conversation(alice, Bob).Last().UserIsTyping);

            UserIsTyping.IsTyping(bob.SecurityData, Alice, sent.Id, true);
            Assert.DoesNotContain(Conversation(alice, Bob), m => m.UserIsTyping);
        }

        [Fact]
        public void PrivateMarkIsReportedBySynchronization()
        {
            var kept = PostMessage.Post(alice.SecurityData, Bob, "público", ContactType.Person);
            var hidden = PostMessage.Post(alice.SecurityData, Bob, "secreto", ContactType.Person);

            // A message marked private drops out of the normal listing but is still reported by
            // the synchronizing listing, which returns only the hidden id here.
            SetPrivateMessage.SetPrivate(alice.SecurityData, new List<Message> { hidden });

            Assert.Equal(new[] { kept.Id }, Conversation(alice, Bob).Select(m => m.Id));
            var sync = ListMessagesSyncronize.List(alice.SecurityData, Bob, DateTime.MinValue);
            Assert.Equal(new[] { hidden.Id }, sync.Messages.Select(m => m.Id));
        }

        [Fact]
        public void DeletedMessagesLeaveOnlyTheDeletersConversation()
        {
            var first = PostMessage.Post(alice.SecurityData, Bob, "uno", ContactType.Person);
            var second = PostMessage.Post(alice.SecurityData, Bob, "dos", ContactType.Person);
            var reply = PostMessage.Post(bob.SecurityData, Alice, "tres", ContactType.Person);

            // Deleting removes messages from Alice's view only, and synchronization reports the
            // deleted ids in posting order. DeleteAll then empties her side, while Bob still sees
            // all three messages.
            DeleteMessage.Delete(alice.SecurityData, new List<Message> { first, second });

            Assert.Equal(new[] { reply.Id }, Conversation(alice, Bob).Select(m => m.Id));
            Assert.Equal(new[] { first.Id, second.Id }, ListMessagesSyncronize.List(alice.SecurityData, Bob, DateTime.MinValue).Messages.Select(m => m.Id));

            DeleteMessage.DeleteAll(alice.SecurityData, Bob);

            Assert.Empty(Conversation(alice, Bob));
            Assert.Equal(3, Conversation(bob, Alice).Count);
        }

        [Fact]
        public void MessageToSomeoneWhoBlockedTheSenderIsRefused()
        {
            // Bob adds Alice as a contact with the final flag set. RawName passes her username
            // without its first two characters. After this, Alice's post is expected to throw
            // PostMessageException.
            AddContact.Create(bob.SecurityData, Service.RawName(alice), ContactType.Normal, null, true);

            Assert.Throws<PostMessageException>(() => PostMessage.Post(alice.SecurityData, Bob, "Hola", ContactType.Person));
        }

        [Fact]
        public void RecentsCountTheConversationsMessages()
        {
            PostMessage.Post(alice.SecurityData, Bob, "uno", ContactType.Person);
            PostMessage.Post(alice.SecurityData, Bob, "dos", ContactType.Person);
            // Making Alice Bob's contact is what lets the recent entry report IsContact as true.
            AddContact.Create(bob.SecurityData, Service.RawName(alice), ContactType.Selmevia, false);

            var recents = ListRecentMessages.List(bob.SecurityData, "es", false, null);

            Assert.Equal(2, recents.TotalMessages);
            Assert.Equal(2, recents.TotalMessagesNotRead);
            var recent = Assert.Single(recents.Recents);
            Assert.Equal(Alice, recent.PersonId);
            Assert.Equal("dos", recent.LastMessage);
            Assert.Equal(2, recent.TotalMessagesNotRead);
            Assert.True(recent.IsContact);
            // Filtering by a person id that has no conversation with Bob gives an empty list
            // instead of an error.
            Assert.Empty(ListRecentMessages.List(bob.SecurityData, "es", false, Alice + 1000).Recents);
        }

        [Fact]
        public void SentFileIsListedAndDownloaded()
        {
            // A uniquely named temporary file with a .png name is sent as a chat file. The test
            // expects it to be typed as an image, to reach Bob with the same URL, and to download
            // byte-for-byte identical.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            System.IO.File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2, 255 });

            var sent = AddFile.Add(alice.SecurityData, path, FileType.Chat_Person, Bob);

            Assert.Equal(FileContentType.Image, sent.FileContent);
            Assert.Equal(Alice, sent.From);
            var received = Conversation(bob, Alice).Single();
            Assert.Equal(sent.Id, received.Id);
            Assert.Equal(sent.FileUrl, received.FileUrl);
            var copy = Path.GetTempFileName();
            FileDownloader.Download(received.FileUrl, copy);
            Assert.Equal(System.IO.File.ReadAllBytes(path), System.IO.File.ReadAllBytes(copy));
        }
    }
}
