/*
 * Checks the rules that need no live exchange: lenient conversion of XML text, Unix time
 * arithmetic, how message status is derived, how the recent-message totals are kept, and the
 * argument checks each call makes. Most cases pin a boundary or a malformed input.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Utilitys;
using Xunit;

namespace GallaVia.RenviNix.Tests
{
    public class RuleTests
    {
        [Fact]
        public void XmlValuesFallBackInsteadOfThrowing()
        {
            // Bad text never throws. A negative or non-numeric number gives 0, null gives an empty
            // string, and 3000000000 exceeds the Int32 maximum of 2147483647, so it gives
            // DateTime.MinValue. The value 946684800 is 10957 days of 86400 seconds, which is
            // 2000-01-01 UTC.
            Assert.Equal(42UL, XmlValueConverter.ToULong("42"));
            Assert.Equal(0UL, XmlValueConverter.ToULong("-1"));
            Assert.Equal(0, XmlValueConverter.ToInt("siete"));
            Assert.Equal(string.Empty, XmlValueConverter.ToString(null));
            Assert.Equal(DateTime.MinValue, XmlValueConverter.ToDateTimeFromUnixTime("3000000000"));
            // The result is compared after ToUniversalTime so the assertion holds in any local
            // time zone.
            Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc), XmlValueConverter.ToDateTimeFromUnixTime("946684800").ToUniversalTime());
        }

        [Fact]
        public void OnlyALowerCaseYIsTrue()
        {
            // Only the exact lowercase "y" counts as true; uppercase, longer words and null are
            // all false.
            Assert.True(XmlValueConverter.ToBool("y"));
            Assert.False(XmlValueConverter.ToBool("Y"));
            Assert.False(XmlValueConverter.ToBool("yes"));
            Assert.False(XmlValueConverter.ToBool(null));
        }

        [Fact]
        public void FileTypesAreMatchedExactly()
        {
            // Element text is matched case-sensitively, "map" maps to Location, and a null element
            // gives Undefined.
            Assert.Equal(FileContentType.Image, XmlValueConverter.ToFileContent(new XElement("file_type", "image")));
            Assert.Equal(FileContentType.Location, XmlValueConverter.ToFileContent(new XElement("file_type", "map")));
            Assert.Equal(FileContentType.Undefined, XmlValueConverter.ToFileContent(new XElement("file_type", "Image")));
            Assert.Equal(FileContentType.Undefined, XmlValueConverter.ToFileContent(null));
        }

        [Fact]
        public void UnixTimeCountsSecondsSince1970AndStopsIn2038()
        {
            var date = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            Assert.Equal(946684800, UnixTimeConverter.DateTimeToUnixTime(date));
            Assert.Equal(date, UnixTimeConverter.UnixTimeToDateTime(946684800).ToUniversalTime());
            // The year 2040 is past 2147483647 seconds after 1970, which falls in January 2038, so
            // the conversion overflows instead of wrapping.
            Assert.Throws<OverflowException>(() => UnixTimeConverter.DateTimeToUnixTime(new DateTime(2040, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public void ReadOutranksPushedInTheStatus()
        {
            // The two flags are the read and pushed arguments. When both are set, Read wins;
            // pushed alone gives Pushed, and neither gives Sent.
            Func<bool, bool, Message> message = (read, pushed) => new Message(1, DateTime.Now, DateTime.Now, 2, "m", 3, read, pushed, "", "", FileContentType.Undefined);

            Assert.Equal(MessageStatusType.Sent, message(false, false).Status);
            Assert.Equal(MessageStatusType.Pushed, message(false, true).Status);
            Assert.Equal(MessageStatusType.Read, message(true, true).Status);
        }

        [Fact]
        public void RecentsReadAndRemoveKeepTheTotals()
        {
            var recents = new RecentMessages { TotalMessages = 5, TotalMessagesNotRead = 3 };
            var first = new RecentMessage { PersonId = 1, TotalMessages = 3, TotalMessagesNotRead = 2 };
            recents.Recents.Add(first);
            recents.Recents.Add(new RecentMessage { PersonId = 2, TotalMessages = 2, TotalMessagesNotRead = 1 });

            // Reading person 1 zeroes its 2 unread, so the overall unread drops from 3 to 1, while
            // the total of 5 stays.
            recents.Read(1);
            Assert.Equal(0, first.TotalMessagesNotRead);
            Assert.Equal(1, recents.TotalMessagesNotRead);
            Assert.Equal(5, recents.TotalMessages);

            // Removing person 2 subtracts its 2 messages and 1 unread, giving 3 and 0. Removing
            // the unknown id 99 changes nothing.
            recents.Remove(2);
            recents.Remove(99);
            Assert.Equal(new[] { first }, recents.Recents);
            Assert.Equal(3, recents.TotalMessages);
            Assert.Equal(0, recents.TotalMessagesNotRead);
        }

        [Fact]
        public void CallsRefuseMissingArgumentsBeforeTheyPost()
        {
            // Each call is expected to throw on its arguments alone. Whitespace-only text counts
            // as missing, an empty message list gives ArgumentNullException, and a zero id or
            // ContactType.Undefined gives ArgumentException.
            var security = new Security(1, 1, "code");
            // Built with a zero last argument; SetPrivate and Delete both reject this list with
            // ArgumentException rather than ArgumentNullException.
            var noPerson = new List<Message> { new Message(5, DateTime.Now, 1, 0) };

            Assert.Throws<ArgumentNullException>(() => Logon.Authenticate("ana", " ", "device"));
            Assert.Throws<ArgumentNullException>(() => AddUser.Create("ana", "secret", "", "device"));
            Assert.Throws<ArgumentNullException>(() => AddContact.Create(security, " ", ContactType.Normal));
            Assert.Throws<ArgumentException>(() => EditContact.Edit(security, 0));
            Assert.Throws<ArgumentNullException>(() => ListContacts.List(null, DateTime.MinValue));
            Assert.Throws<ArgumentNullException>(() => InviteToContact.Invite(security, "", "Hola"));
            Assert.Throws<ArgumentNullException>(() => SearchUser.Search(null, "ana"));
            Assert.Throws<ArgumentNullException>(() => ListUser.List(null, "ana"));
            Assert.Throws<ArgumentException>(() => PostMessage.Post(security, 2, "Hola", ContactType.Undefined));
            Assert.Throws<ArgumentException>(() => PostMessage.Post(security, 0, "Hola", ContactType.Person));
            Assert.Throws<ArgumentException>(() => UserIsTyping.IsTyping(security, 2, 0));
            Assert.Throws<ArgumentException>(() => SetReadMessage.SetRead(security, 0));
            Assert.Throws<ArgumentNullException>(() => SetPrivateMessage.SetPrivate(security, new List<Message>()));
            Assert.Throws<ArgumentException>(() => SetPrivateMessage.SetPrivate(security, noPerson));
            Assert.Throws<ArgumentException>(() => DeleteMessage.Delete(security, noPerson));
            Assert.Throws<ArgumentException>(() => DeleteMessage.DeleteAll(security, 0));
            Assert.Throws<ArgumentException>(() => ListMessagesSyncronize.List(security, 0, DateTime.MinValue));
            Assert.Throws<ArgumentNullException>(() => PrivateLogon.Authenticate(security, ""));
            Assert.Throws<ArgumentNullException>(() => PrivateLogout.Logout(null));
            Assert.Throws<ArgumentNullException>(() => EditProfile.Edit(null));
            Assert.Throws<ArgumentNullException>(() => FileDownloader.Download(" ", "copy"));
        }
    }
}
