// Stands in for the chat web service that GallaVia.RenviNix talks to: accounts, sessions, contacts,
// messages, typing notices, private passwords and stored files, all in memory, and the rules of
// each call. Booleans travel as y/n and times as Unix seconds.
using System.Net.Mail;
using System.Xml.Linq;

namespace GallaViaServer;

public class ChatService
{
    // com_type of an account of this network, as the library numbers ContactType.Selmevia.
    private const int ServiceComType = 3;

    private readonly object gate = new object();
    private readonly string baseUrl;
    private readonly List<Account> accounts = new List<Account>();
    private readonly List<Session> sessions = new List<Session>();
    private readonly List<ContactEntry> contacts = new List<ContactEntry>();
    private readonly List<ChatMessage> messages = new List<ChatMessage>();
    private readonly HashSet<(ulong From, ulong To)> typing = new HashSet<(ulong From, ulong To)>();
    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    // The thumbnail of a file that is not an image: a blank 1x1 PNG, stored once.
    private readonly string blankThumbUrl;
    private ulong lastId;
    private int lastDeviceId;

    public ChatService(string baseUrl)
    {
        this.baseUrl = baseUrl;
        blankThumbUrl = Store("blank.png", Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="));
    }

    private static long Now
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    public byte[] GetFile(string path)
    {
        lock (gate)
            return files.GetValueOrDefault(path);
    }

    public XElement Answer(string path, Form form)
    {
        lock (gate)
        {
            switch (path)
            {
                case "user/create/": return CreateUser(form);
                case "user/checkusername/": return CheckUsername(form);
                case "user/login/": return Login(form);
            }

            var session = sessions.FirstOrDefault(s => s.PersonId.ToString() == form["person_id"]
                && s.DeviceId.ToString() == form["device_id"] && s.AccessCode == form["access_code"])
                ?? throw new ServiceError("Invalid access code");
            var me = AccountOf(session.PersonId);
            switch (path)
            {
                case "user/profile/":
                    return User(E("name", me.Name), E("email", me.Email), E("image_url", me.ImageUrl), E("cellnumber", me.CellNumber));
                case "user/profileedit/": return EditProfile(me, form);
                case "user/contact/add/": return AddContact(me, form);
                case "user/contact/relations/": return EditContact(me, form);
                case "user/contact/listallcom/": return ListContacts(me, form);
                case "user/contact/invite/": return Invite(form);
                case "user/searchuser/": return People(form["search"] ?? "", true);
                case "user/listusername/": return People(form["username"] ?? "", false);
                case "user/private/create/": return CreatePrivatePassword(me, form);
                case "user/private/login/": return PrivateLogin(session, me, form);
                case "user/private/leave_tmp/":
                    session.PrivateMode = false;
                    return User(E("private_mode", "n"));
                case "msg/post/": return Post(session, form);
                case "msg/file/": return AddFile(session, form);
                case "msg/list/": return ListMessages(session, form);
                case "msg/typing/": return Typing(me, form);
                case "msg/saw/": return Saw(me, form);
                case "msg/private/": return SetPrivate(me, form);
                case "msg/delete/": return Delete(me, form);
                case "msg/deleteall/": return DeleteAll(me, form);
                case "msg/listpvtdel/": return ListPrivateAndDeleted(me, form);
                case "msg/recent/": return Recents(session, form);
                default: throw new ServiceError("Unknown request " + path);
            }
        }
    }

    private XElement CreateUser(Form form)
    {
        var username = Required(form, "username");
        var password = Required(form, "password");
        var email = Required(form, "email");
        CheckUsername(form);

        var account = new Account { Id = ++lastId, UserName = username, Password = password, Email = email, Name = username };
        accounts.Add(account);
        return SignIn(account);
    }

    private XElement CheckUsername(Form form)
    {
        if (FindAccount(Required(form, "username")) != null)
            throw new ServiceError("Username already taken");
        return User(E("free", "y"));
    }

    private XElement Login(Form form)
    {
        var account = FindAccount(form["username"]);
        if (account == null || account.Password != form["password"])
            throw new ServiceError("Invalid username or password");
        return SignIn(account);
    }

    // Every sign-in opens a session of its own, with a new device id and access code.
    private XElement SignIn(Account account)
    {
        var session = new Session { PersonId = account.Id, DeviceId = ++lastDeviceId, AccessCode = Guid.NewGuid().ToString("N") };
        sessions.Add(session);
        return User(E("person_id", account.Id), E("device_id", session.DeviceId), E("access_code", session.AccessCode));
    }

    private XElement EditProfile(Account me, Form form)
    {
        var thumb = "";
        if (form.FileData != null)
            me.ImageUrl = thumb = Store(form.FileName, form.FileData);
        else if (!string.IsNullOrWhiteSpace(form["pic_url"]))
            me.ImageUrl = form["pic_url"];
        if (!string.IsNullOrWhiteSpace(form["name"]))
            me.Name = form["name"];
        if (!string.IsNullOrWhiteSpace(form["cellnumber"]))
            me.CellNumber = form["cellnumber"];
        return User(E("file_thumb_url", thumb));
    }

    private XElement AddContact(Account me, Form form)
    {
        var person = FindAccount(form["username"]) ?? throw new ServiceError("User not found");
        var entry = contacts.FirstOrDefault(c => c.Owner == me.Id && c.PersonId == person.Id);
        if (entry == null)
            contacts.Add(entry = new ContactEntry { Id = ++lastId, Owner = me.Id, PersonId = person.Id });

        var name = (form["first"] + " " + form["last"]).Trim();
        if (name.Length > 0)
            entry.Name = name;
        entry.Deleted = false;
        entry.Blocked = Flag(form["blocked"]) ?? entry.Blocked;
        entry.Private = Flag(form["private"]) ?? entry.Private;
        entry.ChangedAt = Now;
        return User(E("contact_id", entry.Id), E("person_id", person.Id));
    }

    private XElement EditContact(Account me, Form form)
    {
        var entry = contacts.FirstOrDefault(c => c.Owner == me.Id && c.PersonId.ToString() == form["contact_person_id"])
            ?? throw new ServiceError("Contact not found");
        entry.Blocked = Flag(form["block"]) ?? entry.Blocked;
        entry.Private = Flag(form["private"]) ?? entry.Private;
        entry.Deleted = Flag(form["delete"]) ?? entry.Deleted;
        entry.CanSeeMeOnline = Flag(form["can_see_me_online"]) ?? entry.CanSeeMeOnline;
        entry.ChangedAt = Now;
        return User(E("contact_id", entry.Id));
    }

    // Each filter applies only when posted; deleted contacts are left out unless asked for.
    private XElement ListContacts(Account me, Form form)
    {
        var since = Long(form["since"]);
        var found = contacts.Where(c => c.Owner == me.Id && c.ChangedAt >= since
            && Matches(form["block"], c.Blocked) && Matches(form["private"], c.Private)
            && Matches(form["deleted"] ?? "n", c.Deleted) && Matches(form["can_see_me_online"], c.CanSeeMeOnline)
            && (form["contact_person_id"] == null || c.PersonId.ToString() == form["contact_person_id"])).ToList();

        var query = QueryTime();
        if (found.Count == 0)
            return User(E("error", "No contacts found"), query);

        return User(new XElement("contacts", found.Select(c =>
        {
            var person = AccountOf(c.PersonId);
            return new XElement("contact",
                E("contact_person_id", c.PersonId), E("blocked", YN(c.Blocked)), E("private", YN(c.Private)),
                E("deleted", YN(c.Deleted)), E("contact_img_url", person.ImageUrl), E("contact_name", c.Name ?? person.Name),
                new XElement("person_com_types", new XElement("person_com_type",
                    E("com_type", ServiceComType), E("username", person.UserName), E("username_id", person.Id))));
        })), query);
    }

    // No mail leaves this stand-in; the addresses are checked as a mail server would take them.
    private static XElement Invite(Form form)
    {
        Required(form, "msg");
        var addresses = (form["to"] ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (addresses.Length == 0 || !addresses.All(a => MailAddress.TryCreate(a, out var mail) && mail.Address == a))
            throw new ServiceError("Email not sent");
        return User(E("sent", "y"));
    }

    // The search looks in user names and names; the list by user name in user names alone.
    private XElement People(string text, bool byName)
    {
        var found = accounts.Where(a => Contains(a.UserName, text) || (byName && Contains(a.Name, text)));
        return User(new XElement("people", found.Select(a => new XElement("person",
            E("person_id", a.Id), E("username", a.UserName), E("name", a.Name), E("image_url", a.ImageUrl)))));
    }

    private static XElement CreatePrivatePassword(Account me, Form form)
    {
        if (me.PrivatePassword != null)
            throw new ServiceError("Private password already created");
        me.PrivatePassword = Required(form, "password");
        me.PrivateQuestion = Required(form, "question");
        me.PrivateAnswer = Required(form, "answer");
        return User(E("private_password_created", "y"));
    }

    private static XElement PrivateLogin(Session session, Account me, Form form)
    {
        if (me.PrivatePassword == null)
            throw new ServiceError("Private password not created");
        if (me.PrivatePassword != form["password"])
            throw new ServiceError("Bad password");
        session.PrivateMode = true;
        return User(E("private_password_accepted", "y"));
    }

    private XElement Post(Session session, Form form)
    {
        var to = Recipient(session, form);
        var message = NewMessage(session.PersonId, to.Id, Required(form, "message"), PrivateFlag(session, form["private"]));
        return User(new XElement("chat", E("chat_id", message.Id), E("sent_unix", message.Sent)));
    }

    // A file sent in private mode is a private message.
    private XElement AddFile(Session session, Form form)
    {
        if (form.FileData == null)
            throw new ServiceError("No file sent");
        var to = Recipient(session, form);
        var message = NewMessage(session.PersonId, to.Id, Path.GetFileName(form.FileName), session.PrivateMode);
        message.FileUrl = Store(form.FileName, form.FileData);
        message.FileType = FileType(form.FileName);
        message.FileThumbUrl = message.FileType == "image" ? message.FileUrl : blankThumbUrl;
        return User(new XElement("chat", E("chat_id", message.Id), E("sent_unix", message.Sent),
            E("file_url", message.FileUrl), E("file_thumb_url", message.FileThumbUrl), E("file_type", message.FileType)));
    }

    // Listing a conversation pushes the messages that it hands to their recipient.
    private XElement ListMessages(Session session, Form form)
    {
        var me = session.PersonId;
        var other = Ulong(form["person_to"]);
        var since = Long(form["time_since"]);
        var isPrivate = PrivateFlag(session, form["private"]);
        var found = Conversation(me, other).Where(m => !m.DeletedBy.Contains(me) && m.Private == isPrivate && m.ChangedAt >= since).ToList();
        foreach (var message in found.Where(m => m.To == me && !m.Pushed))
        {
            message.Pushed = true;
            message.ChangedAt = Now;
        }

        return User(new XElement("chats", found.Select(m => new XElement("chat",
                E("chat_id", m.Id), E("created_unixtime", m.Created), E("sent_unixtime", m.Sent), E("person_from", m.From),
                E("person_to", m.To), E("message", m.Text), E("read", YN(m.Read)), E("pushed", YN(m.Pushed)),
                E("file_url", m.FileUrl), E("file_thumb_url", m.FileThumbUrl), E("file_type", m.FileType)))),
            E("typing", YN(typing.Contains((other, me)))), QueryTime());
    }

    private XElement Typing(Account me, Form form)
    {
        var to = Ulong(Required(form, "person_to"));
        if (form["delete"] == "y")
            typing.Remove((me.Id, to));
        else
            typing.Add((me.Id, to));
        return User(E("typing", YN(typing.Contains((me.Id, to)))));
    }

    private XElement Saw(Account me, Form form)
    {
        var other = Ulong(form["person_to"]);
        var upTo = form["up_to"] == null ? Now : Long(form["up_to"]);
        var read = messages.Where(m => m.From == other && m.To == me.Id && !m.Read && m.Sent <= upTo).ToList();
        foreach (var message in read)
        {
            message.Read = message.Pushed = true;
            message.ChangedAt = Now;
        }
        return User(E("read", read.Count));
    }

    private XElement SetPrivate(Account me, Form form)
    {
        foreach (var message in Chats(me, form))
        {
            message.Private = form["private"] == "y";
            message.ChangedAt = Now;
        }
        return User(E("private", form["private"]));
    }

    // A deletion hides the messages from the one who deletes them; the other keeps them.
    private XElement Delete(Account me, Form form)
    {
        return Hide(me, Chats(me, form));
    }

    private XElement DeleteAll(Account me, Form form)
    {
        return Hide(me, Conversation(me.Id, Ulong(form["person_to"])).ToList());
    }

    private static XElement Hide(Account me, List<ChatMessage> found)
    {
        foreach (var message in found)
        {
            message.DeletedBy.Add(me.Id);
            message.ChangedAt = Now;
        }
        return User(E("deleted", found.Count));
    }

    private XElement ListPrivateAndDeleted(Account me, Form form)
    {
        var since = Long(form["time_since"]);
        var found = Conversation(me.Id, Ulong(form["person_to"])).Where(m => (m.DeletedBy.Contains(me.Id) || m.Private) && m.ChangedAt >= since);
        return User(new XElement("chats", found.Select(m => new XElement("chat",
            E("chat_id", m.Id), E("sent_unixtime", m.Sent), E("person_from", m.From), E("person_to", m.To)))), QueryTime());
    }

    // One entry a person spoken with, from the messages that this session's mode shows.
    private XElement Recents(Session session, Form form)
    {
        var me = session.PersonId;
        var isPrivate = PrivateFlag(session, form["private"]);
        // The session's person_id comes first; a second one names the conversation asked for.
        var asked = form.Values("person_id").Skip(1).FirstOrDefault();
        var conversations = messages.Where(m => (m.From == me || m.To == me) && !m.DeletedBy.Contains(me) && m.Private == isPrivate)
            .GroupBy(m => m.From == me ? m.To : m.From)
            .Where(g => asked == null || g.Key.ToString() == asked).ToList();

        return User(E("total_messages", conversations.Sum(g => g.Count())),
            E("total_not_read", conversations.Sum(g => g.Count(m => m.To == me && !m.Read))),
            new XElement("recents", conversations.Select(g =>
            {
                var person = AccountOf(g.Key);
                var last = g.Last();
                return new XElement("recent",
                    E("person_id", person.Id), E("name", person.Name), E("username", person.UserName), E("image_url", person.ImageUrl),
                    E("last_message", last.Text), E("sent_unixtime", last.Sent), E("total_messages", g.Count()),
                    E("total_not_read", g.Count(m => m.To == me && !m.Read)),
                    E("is_contact", YN(contacts.Any(c => c.Owner == me && c.PersonId == g.Key && !c.Deleted))));
            })));
    }

    private Account Recipient(Session session, Form form)
    {
        var to = accounts.FirstOrDefault(a => a.Id.ToString() == form["person_to"]) ?? throw new ServiceError("Recipient not found");
        if (contacts.Any(c => c.Owner == to.Id && c.PersonId == session.PersonId && c.Blocked))
            throw new ServiceError("The recipient does not accept msgs from the sender");
        return to;
    }

    private static bool PrivateFlag(Session session, string value)
    {
        if (value == "y" && !session.PrivateMode)
            throw new ServiceError("Private mode is not active");
        return value == "y";
    }

    private ChatMessage NewMessage(ulong from, ulong to, string text, bool isPrivate)
    {
        var message = new ChatMessage { Id = ++lastId, From = from, To = to, Text = text, Private = isPrivate, Created = Now, Sent = Now, ChangedAt = Now };
        messages.Add(message);
        typing.Remove((from, to));
        return message;
    }

    private IEnumerable<ChatMessage> Conversation(ulong one, ulong other)
    {
        return messages.Where(m => (m.From == one && m.To == other) || (m.From == other && m.To == one));
    }

    // The messages named by chat_id, each of them sent or received by me.
    private List<ChatMessage> Chats(Account me, Form form)
    {
        return Required(form, "chat_id").Split(',').Select(id =>
            messages.FirstOrDefault(m => m.Id.ToString() == id.Trim() && (m.From == me.Id || m.To == me.Id))
            ?? throw new ServiceError("Message not found")).ToList();
    }

    private string Store(string fileName, byte[] data)
    {
        var path = string.Format("files/{0}/{1}", files.Count + 1, Uri.EscapeDataString(Path.GetFileName(fileName)));
        files[path] = data;
        return baseUrl + path;
    }

    private static string FileType(string fileName)
    {
        switch (Path.GetExtension(fileName).ToLowerInvariant())
        {
            case ".bmp": case ".jpg": case ".jpeg": case ".png": case ".gif": return "image";
            case ".mov": return "video";
            case ".pdf": return "pdf";
            case ".doc": case ".docx": return "word";
            case ".xls": case ".xlsx": return "excel";
            case ".ppt": case ".pptx": case ".pps": case ".ppsx": return "powerpoint";
            case ".zip": case ".rar": return "compressed";
            default: return "file";
        }
    }

    private Account FindAccount(string username)
    {
        return accounts.FirstOrDefault(a => string.Equals(a.UserName, username, StringComparison.OrdinalIgnoreCase));
    }

    private Account AccountOf(ulong id)
    {
        return accounts.First(a => a.Id == id);
    }

    // The last whole second: a change made later in the current second still comes with the next
    // query, which starts one second after this time.
    private static XElement QueryTime()
    {
        return E("query_unixtime", Now - 1);
    }

    private static string Required(Form form, string name)
    {
        var value = form[name];
        if (string.IsNullOrWhiteSpace(value))
            throw new ServiceError("Missing " + name);
        return value;
    }

    private static bool Matches(string filter, bool value)
    {
        return filter == null || (filter == "y") == value;
    }

    private static bool? Flag(string value)
    {
        return value == null ? (bool?)null : value == "y";
    }

    private static bool Contains(string value, string text)
    {
        return value != null && value.Contains(text, StringComparison.OrdinalIgnoreCase);
    }

    private static long Long(string value)
    {
        return long.TryParse(value, out var result) ? result : 0;
    }

    private static ulong Ulong(string value)
    {
        return ulong.TryParse(value, out var result) ? result : 0;
    }

    private static string YN(bool value)
    {
        return value ? "y" : "n";
    }

    private static XElement E(string name, object value)
    {
        return new XElement(name, value);
    }

    private static XElement User(params object[] content)
    {
        return new XElement("user", content);
    }

    private class Account
    {
        public ulong Id;
        public string UserName, Password, Email, Name, ImageUrl, CellNumber, PrivatePassword, PrivateQuestion, PrivateAnswer;
    }

    private class Session
    {
        public ulong PersonId;
        public int DeviceId;
        public string AccessCode;
        public bool PrivateMode;
    }

    private class ContactEntry
    {
        public ulong Id, Owner, PersonId;
        public string Name;
        public bool Blocked, Private, Deleted, CanSeeMeOnline;
        public long ChangedAt;
    }

    private class ChatMessage
    {
        public ulong Id, From, To;
        public string Text, FileUrl, FileThumbUrl, FileType;
        public long Created, Sent, ChangedAt;
        public bool Pushed, Read, Private;
        public HashSet<ulong> DeletedBy = new HashSet<ulong>();
    }
}
