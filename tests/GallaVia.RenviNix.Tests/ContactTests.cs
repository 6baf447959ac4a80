/*
 * Runs the library's contact and lookup calls against the service: adding, editing and listing
 * contacts under filters, sending invitations, and finding users by name and by user name. It also
 * checks that form characters travel through unchanged and what error text a call gets when the
 * service does not know its access code. Tests that need users make their own with
 * Service.NewUser, so a new user's contact list holds only what that test added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Model;
using Xunit;

namespace GallaVia.RenviNix.Tests
{
    public class ContactTests
    {
        [Fact]
        public void AddedContactIsListedWithItsNetworkName()
        {
            var user = Service.NewUser();
            var friend = Service.NewUser();

            var added = AddContact.Create(user.SecurityData, Service.RawName(friend), ContactType.Selmevia, false);

            Assert.Equal(friend.SecurityData.PersonId, added.PersonId);
            var result = ListContacts.List(user.SecurityData, DateTime.MinValue, null, false);
            var contact = Assert.Single(result.Contacts);
            Assert.Equal(friend.SecurityData.PersonId, contact.PersonId);
            var social = Assert.Single(contact.SocialContacts);
            Assert.Equal(ContactType.Selmevia, social.ComType);
            Assert.Equal(Service.RawName(friend), social.UserName);
            Assert.NotEqual(DateTime.MinValue, result.LastSearch);
        }

        [Fact]
        public void EditedContactMovesBetweenTheFilteredLists()
        {
            var user = Service.NewUser();
            var friend = Service.NewUser();
            var id = friend.SecurityData.PersonId;
            AddContact.Create(user.SecurityData, Service.RawName(friend), ContactType.Selmevia, false);

            EditContact.Edit(user.SecurityData, id, 0, true);
            Assert.True(ListContacts.List(user.SecurityData, DateTime.MinValue, true).Contacts.Single().Blocked);

            EditContact.Edit(user.SecurityData, id, 0, null, true);
            Assert.Empty(ListContacts.List(user.SecurityData, DateTime.MinValue, null, false).Contacts);
            Assert.Equal(id, ListContacts.List(user.SecurityData, DateTime.MinValue, null, true).Contacts.Single().PersonId);

            EditContact.Edit(user.SecurityData, id, 0, null, null, true);
            Assert.Empty(ListContacts.List(user.SecurityData, DateTime.MinValue).Contacts);
            Assert.True(ListContacts.List(user.SecurityData, DateTime.MinValue, null, null, true).Contacts.Single().Deleted);
        }

        [Fact]
        public void NoContactsFoundIsAnEmptyList()
        {
            var user = Service.NewUser();

            Assert.Empty(ListContacts.List(user.SecurityData, DateTime.MinValue).Contacts);
        }

        [Fact]
        public void InvitationIsSentOnlyToAnAddress()
        {
            var user = Service.NewUser();

            Assert.True(InviteToContact.Invite(user.SecurityData, "ana@mail.example;bob@mail.example", "Ven a GallaVia", "es"));
            Assert.False(InviteToContact.Invite(user.SecurityData, "not an address", "Ven a GallaVia"));
        }

        [Fact]
        public void UsersAreFoundByNameAndListedByUserName()
        {
            var user = Service.NewUser();
            var friend = Service.NewUser();
            var name = Service.RawName(friend);

            var found = SearchUser.Search(user.SecurityData, name.ToUpperInvariant()).Single();
            Assert.Equal(friend.SecurityData.PersonId, found.SecurityData.PersonId);
            Assert.Equal(friend.UserName, found.UserName);

            var listed = ListUser.List(user.SecurityData, name).Single();
            Assert.Equal(friend.SecurityData.PersonId, listed.SecurityData.PersonId);
        }

        [Fact]
        public void FormCharactersInTheTextReachTheServiceWhole()
        {
            var name = "ana&co+" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var friend = AddUser.Create(name, "p&ss=w+rd", "ana@mail.example", "device");

            var security = Logon.Authenticate(name, "p&ss=w+rd", "device");

            Assert.Equal(friend.SecurityData.PersonId, security.PersonId);
            var user = Service.NewUser();
            Assert.Equal(security.PersonId, SearchUser.Search(user.SecurityData, name).Single().SecurityData.PersonId);
            Assert.Equal(security.PersonId, ListUser.List(user.SecurityData, name).Single().SecurityData.PersonId);
            Assert.Equal(security.PersonId, AddContact.Create(user.SecurityData, name, ContactType.Selmevia, false, null, "", "Ana & Co").PersonId);
            Assert.True(InviteToContact.Invite(user.SecurityData, "ana&co@mail.example", "Ven & habla"));
        }

        [Fact]
        public void ServiceErrorsCarryTheirTextWithoutMarkup()
        {
            var security = new Security(1, 1, "expired");
            var message = new Message(5, DateTime.Now, 1, 2);
            var calls = new Action[]
            {
                () => ListUser.List(security, "ana"),
                () => SearchUser.Search(security, "ana"),
                () => AddContact.Create(security, "ana", ContactType.Selmevia),
                () => EditContact.Edit(security, 2),
                () => PostMessage.Post(security, 2, "Hola", ContactType.Person),
                () => UserIsTyping.IsTyping(security, 2, 5),
                () => SetReadMessage.SetRead(security, 2),
                () => SetPrivateMessage.SetPrivate(security, new List<Message> { message }),
                () => DeleteMessage.Delete(security, new List<Message> { message }),
                () => DeleteMessage.DeleteAll(security, 2),
                () => PrivateLogon.Authenticate(security, "secret"),
            };

            foreach (var call in calls)
                Assert.Equal("Invalid access code", Assert.ThrowsAny<Exception>(call).Message);
        }
    }
}
