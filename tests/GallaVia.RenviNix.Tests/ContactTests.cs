using System;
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
    }
}
