/*
 * Runs the library's account calls against the service: registration and sign-in, the profile with
 * its photo, private mode, and a signed-in User restored from a serialized copy. Each test starts
 * from users of its own, made by Service.NewUser. It checks results through later calls, often by
 * reading the profile again into a fresh User built from the same SecurityData, so that values
 * come from the service rather than from the local object.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using GallaVia.RenviNix.Connection;
using GallaVia.RenviNix.Exceptions;
using GallaVia.RenviNix.Model;
using Xunit;

namespace GallaVia.RenviNix.Tests
{
    public class AccountTests
    {
        [Fact]
        public void RegisteredUserSignsInWithANewSession()
        {
            var user = Service.NewUser();

            var security = Logon.Authenticate(Service.RawName(user), Service.Password, "another-device");

            Assert.Equal(user.SecurityData.PersonId, security.PersonId);
            Assert.NotEqual(user.SecurityData.AccessCode, security.AccessCode);
            GetUserProfile.Get(new User(security));
        }

        [Fact]
        public void WrongPasswordOnSignInIsAnAuthenticationFailure()
        {
            var user = Service.NewUser();

            Assert.Throws<AuthenticationException>(() => Logon.Authenticate(Service.RawName(user), "wrong", "device"));
        }

        [Fact]
        public void TakenUserNameStopsRegistrationBeforeItPosts()
        {
            var user = Service.NewUser();
            var name = Service.RawName(user);

            Assert.ThrowsAny<Exception>(() => AddUser.Create(name, "other-password", "other@mail.example", "device"));

            Assert.Equal(user.SecurityData.PersonId, Logon.Authenticate(name, Service.Password, "device").PersonId);
        }

        [Fact]
        public void ProfileIsReadAndEditedWithAPhoto()
        {
            var user = Service.NewUser();
            GetUserProfile.Get(user);
            Assert.Equal(Service.RawName(user) + "@mail.example", user.Email);

            var photo = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 42 });
            EditProfile.Edit(user, photo, "Ana Lima", "555-0101");

            var read = new User(user.SecurityData);
            GetUserProfile.Get(read);
            Assert.Equal("Ana Lima", read.Name);
            Assert.Equal("555-0101", read.CellNumber);
            Assert.Equal(user.ImageUrl, read.ImageUrl);

            var copy = Path.GetTempFileName();
            FileDownloader.Download(read.ImageUrl, copy);
            Assert.Equal(System.IO.File.ReadAllBytes(photo), System.IO.File.ReadAllBytes(copy));
        }

        [Fact]
        public void ProfileEditWithoutPhotoKeepsTheImage()
        {
            var user = Service.NewUser();
            var photo = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            EditProfile.Edit(user, photo, "Ana", "1");
            var imageUrl = user.ImageUrl;

            EditProfile.Edit(user, null, "Ana Maria", "2");

            Assert.Equal(imageUrl, user.ImageUrl);
            var read = new User(user.SecurityData);
            GetUserProfile.Get(read);
            Assert.Equal("Ana Maria", read.Name);
            Assert.Equal(imageUrl, read.ImageUrl);

            EditProfile.Edit(user, photo);
            Assert.Equal("Ana Maria", user.Name);
            Assert.Equal("2", user.CellNumber);
        }

        [Fact]
        public void PrivateModeIsCreatedEnteredAndLeft()
        {
            var user = Service.NewUser();
            var friend = Service.NewUser();

            Assert.True(CreatePrivatePassword.Create(user.SecurityData, "p&ss word", "Pet?", "Rex & Co"));
            Assert.True(PrivateLogon.Authenticate(user.SecurityData, "p&ss word"));
            PostMessage.Post(user.SecurityData, friend.SecurityData.PersonId, "privado", ContactType.Person, true);
            Assert.Single(ListMessages.List(user.SecurityData, friend.SecurityData.PersonId, DateTime.MinValue, true).Messages);

            Assert.True(PrivateLogout.Logout(user.SecurityData));
            Assert.ThrowsAny<Exception>(() => ListMessages.List(user.SecurityData, friend.SecurityData.PersonId, DateTime.MinValue, true));
        }

        [Fact]
        public void PrivateLogonWithoutPasswordThrowsAndWithAWrongOneIsFalse()
        {
            var user = Service.NewUser();
            Assert.ThrowsAny<Exception>(() => PrivateLogon.Authenticate(user.SecurityData, "WindowsTest"));

            CreatePrivatePassword.Create(user.SecurityData, "right", "question", "answer");

            Assert.False(PrivateLogon.Authenticate(user.SecurityData, "wrong"));
        }

        [Fact]
        public void SignedInUserComesBackWholeFromTheSavedSession()
        {
            var user = Service.NewUser();
            GetUserProfile.Get(user);

            var serializer = new DataContractSerializer(typeof(User));
            var stream = new MemoryStream();
            var writer = XmlDictionaryWriter.CreateBinaryWriter(stream);
            serializer.WriteObject(writer, user);
            writer.Flush();
            stream.Position = 0;
            var saved = (User)serializer.ReadObject(XmlDictionaryReader.CreateBinaryReader(stream, new XmlDictionaryReaderQuotas()));

            Assert.Equal(user.UserName, saved.UserName);
            Assert.Equal(user.Email, saved.Email);
            Assert.Null(saved.Password);
            Assert.Equal(user.SecurityData.ToHttpParameter(), saved.SecurityData.ToHttpParameter());
            GetUserProfile.Get(saved);
        }
    }
}
