using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;
using System.Windows.Threading;
using GallaVia.RenviNix.Model;
using ZenleRa.Utilitys;
using File = System.IO.File;

namespace ZenleRa {
    /// <summary>
    /// Classe responsável por manter em memória todas as informações necessárias para controlar a sessão do cliente.
    /// </summary>
    [DataContract]
    public class SystemSession {
        /// <summary>
        /// The format string for the file path; {0} is the application's base directory.
        /// </summary>
        public const string CONFIGURATION_FILE_NAME = "{0}GallaVia.bin";
        private static SystemSession instance;
        private bool logout;
        private bool privateMode;

        /// <summary>
        /// Holds at most one public and one private manager; AddContactManager refuses a second of
        /// the same kind.
        /// </summary>
        [DataMember]
        private List<ContactsManager> contactsManager;
        [DataMember]
        private List<RecentMessagesManager> recentsManager;
        private User user;
        [DataMember]
        public User User {
            get { return user; }
            set { user = value; }
        }

        // Armazena a UUID do dispositivo.
        private String deviceUid;
        [DataMember]
        public String DeviceUid {
            get { return deviceUid; }
            set { deviceUid = value; }
        }

        // Indica se efetuará o login automático.
        private bool automaticLogin;
        [DataMember]
        public bool AutomaticLogin {
            get { return automaticLogin; }
            set { automaticLogin = value; }
        }

        // Armazena todas as mensagens de todos e quaisquer contatos.
        private Dictionary<ulong, MessagesManager> contactMessages;
        [DataMember]
        public Dictionary<ulong, MessagesManager> ContactMessages {
            get { return contactMessages; }
            set { contactMessages = value; }
        }

        // Armazena/Retorna um gerenciador de mensagens privadas.
        private Dictionary<ulong, MessagesManager> privateContactMessages;
        public Dictionary<ulong, MessagesManager> PrivateContactMessages {
            get { return privateContactMessages; }
            set { privateContactMessages = value; }
        }

        // Retorna o gerenciador de Contatos.
        public ContactsManager ContactsManager {
            get {
                try {
                    // DefaultIfEmpty(null) makes an empty list yield null instead of throwing; any
                    // exception, including a null list after deserialization, also ends in null.
                    return contactsManager.DefaultIfEmpty(null).SingleOrDefault(m => m.IsPrivate == this.PrivateMode);
                } catch {
                    return null;
                }
            }
        }

        // Retorna o gerenciador de mensagens Recentes.
        public RecentMessagesManager RecentsManager {
            get {
                try {
                    return recentsManager.DefaultIfEmpty(null).SingleOrDefault(m => m.IsPrivate == this.PrivateMode);
                } catch {
                    return null;
                }
            }
        }

        // Indica se foi efetuado o Logout do sistema.
        // Após o logout o sistema TEM que ser reiniciado.
        public bool Logout {
            get { return logout; }
            set {
                logout = value;
                if(value) {
                    try {
                        // Desativa o Gerenciador de Contatos, comando RecentMessages e Messages.
                        if (this.ContactsManager != null) this.ContactsManager.Deactive();
                        if (RecentsManager != null) RecentsManager.Deactive();
                        foreach(KeyValuePair<ulong, MessagesManager> item in ContactMessages) {
                            item.Value.Deactive();
                        }

                        // Deleta o arquivo da sessão anterior.
                        string localFilePath = String.Format(CONFIGURATION_FILE_NAME, AppDomain.CurrentDomain.BaseDirectory);
                        File.Delete(localFilePath);
                    } catch { }
                }
            }
        }

        // Indica se o modo privativo está ativado.
        public bool PrivateMode {
            get { return privateMode; }
            // Turning private mode off keeps the private managers in memory; Serialize leaves
            // them out of the saved file.
            set {
                privateMode = value;
                if(value) {
                    // Checa se já existe uma manager privado, caso não tenha ele criar um.
                    try {
                        ContactsManager manager = contactsManager.DefaultIfEmpty(null).SingleOrDefault(m => m.IsPrivate);
                        if(manager == null) {
                            AddContactManager(new ContactsManager(true));
                        }
                    } catch {
                        AddContactManager(new ContactsManager(true));
                    }

                    // Checa apenas se o RecentMessageManage foi encontrado.
                    try {
                        RecentMessagesManager manager = recentsManager.DefaultIfEmpty(null).SingleOrDefault(m => m.IsPrivate);
                        if(manager == null) {
                            AddRecentsManager(new RecentMessagesManager(true));
                        }                        
                    } catch {
                        AddRecentsManager(new RecentMessagesManager(true));
                    }
                }
            }
        }

        /// <summary>
        /// Cria uma instãncia da sessão.
        /// </summary>
        private SystemSession() {
            this.contactsManager = new List<ContactsManager>();
            this.recentsManager = new List<RecentMessagesManager>();
            ContactMessages = new Dictionary<ulong, MessagesManager>();
            PrivateContactMessages = new Dictionary<ulong, MessagesManager>();
        }

        /// <summary>
        /// Retorna a instância atual.
        /// </summary>
        public static SystemSession Instance {
            // Lazy creation without locking; assumes access from a single thread.
            get {
                if(instance == null) {
                    instance = new SystemSession();
                }
                return instance;
            }
        }

        /// <summary>
        /// Tenta instanciar a Session persistente. 
        /// </summary>
        /// <param name="session">Session desserializada</param>
        /// <returns></returns>
        public static SystemSession Instantiate(SystemSession session) {
            if(instance != null)
                throw new Exception("Este objeto já possui uma instância ativa.");
            instance = session;
            // The deserializer skips the constructor, so this dictionary would otherwise stay
            // null.
            instance.PrivateContactMessages = new Dictionary<ulong, MessagesManager>();
            return instance;
        }

        /// <summary>
        /// Salva a Session em arquivo.
        /// </summary>
        public void Serialize() {
            // Remove o gerenciador privado da serialização;
            ContactsManager privateContacts = null;
            RecentMessagesManager privateRecents = null;
            try {
                privateContacts = contactsManager.DefaultIfEmpty(null).SingleOrDefault(m => m.IsPrivate);
                if(privateContacts != null) {
                    contactsManager.Remove(privateContacts);
                }
            } catch { }

            try {
                privateRecents = recentsManager.DefaultIfEmpty(null).SingleOrDefault(m => m.IsPrivate);
                if(privateRecents != null) {
                    recentsManager.Remove(privateRecents);
                }
            } catch { }

            // No método anterior no dispositivo Andorid tinha problema com caracteres que não eram do padrão ASCII.
            string localFilePath = String.Format(CONFIGURATION_FILE_NAME, AppDomain.CurrentDomain.BaseDirectory);
            // FileMode.Create truncates an existing file, so an exception during writing can leave
            // it partly written.
            using(Stream stream = File.Open(localFilePath, FileMode.Create)) {
                var ser = new DataContractSerializer(typeof(SystemSession));
                // Binary XML is compact and holds non-ASCII text without encoding problems; Flush
                // is needed because the writer buffers output.
                XmlDictionaryWriter xw = XmlDictionaryWriter.CreateBinaryWriter(stream);
                ser.WriteObject(xw, this);
                xw.Flush();
            }

            // The private managers go back into the session, so a mode still in force keeps them.
            if(privateContacts != null) contactsManager.Add(privateContacts);
            if(privateRecents != null) recentsManager.Add(privateRecents);
        }

        /// <summary>
        /// Adiciona um novo gerenciador de Contatos na Sessão.
        /// </summary>
        /// <param name="manager"></param>
        public void AddContactManager(ContactsManager manager) {
            // Rejects a second manager of the same kind, so the single lookups elsewhere never
            // meet duplicates.
            if(contactsManager.Where(m => m.IsPrivate == manager.IsPrivate).Count() > 0 )
                throw new Exception("Não é possível adicionar 2 gerenciadores de contato do mesmo tipo.");
            contactsManager.Add(manager);
        }

        /// <summary>
        /// Adiciona um novo gerenciador de mensagens recentes na Sessão.
        /// </summary>
        /// <param name="manager"></param>
        public void AddRecentsManager(RecentMessagesManager manager) {
            if(recentsManager.Where(m => m.IsPrivate == manager.IsPrivate).Count() > 0)
                throw new Exception("Não é possível adicionar 2 gerenciadores de mensagens recentes do mesmo tipo.");
            recentsManager.Add(manager);
        }

        /// <summary>
        /// Limpa/Para a intância atual do Objeto
        /// </summary>
        public void RemoveInstance() {
            if (this.ContactsManager != null) this.ContactsManager.Stop();
            if (RecentsManager != null) RecentsManager.Stop();
            foreach(KeyValuePair<ulong, MessagesManager> item in ContactMessages) {
                item.Value.Stop();
            }
            // Clearing the field lets Instantiate install a new session.
            instance = null;
        }
    }
}
