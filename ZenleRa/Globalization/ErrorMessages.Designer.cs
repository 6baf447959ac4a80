namespace ZenleRa.Globalization {
    /// <summary>
    ///   Uma classe de recurso fortemente tipado, para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Esta classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str, ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessages() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache utilizada por esta classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZenleRa.Globalization.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos usando esta classe de recurso fortemente tipado.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string chatMessage_Send {
            get {
                return ResourceManager.GetString("chatMessage_Send", resourceCulture);
            }
        }
        
        internal static string chatMessage_Upload {
            get {
                return ResourceManager.GetString("chatMessage_Upload", resourceCulture);
            }
        }
        
        internal static string chatMessage_Upload_NeedContact {
            get {
                return ResourceManager.GetString("chatMessage_Upload_NeedContact", resourceCulture);
            }
        }
        
        internal static string contacts_Delete {
            get {
                return ResourceManager.GetString("contacts_Delete", resourceCulture);
            }
        }
        
        internal static string contacts_NotPrivate {
            get {
                return ResourceManager.GetString("contacts_NotPrivate", resourceCulture);
            }
        }
        
        internal static string contacts_Private {
            get {
                return ResourceManager.GetString("contacts_Private", resourceCulture);
            }
        }
        
        internal static string fileDownload_Downloading {
            get {
                return ResourceManager.GetString("fileDownload_Downloading", resourceCulture);
            }
        }
        
        internal static string listMessages_Delete {
            get {
                return ResourceManager.GetString("listMessages_Delete", resourceCulture);
            }
        }
        
        internal static string listMessages_Private {
            get {
                return ResourceManager.GetString("listMessages_Private", resourceCulture);
            }
        }
        
        internal static string login_Authenticate {
            get {
                return ResourceManager.GetString("login_Authenticate", resourceCulture);
            }
        }
        
        internal static string login_OtherProblem {
            get {
                return ResourceManager.GetString("login_OtherProblem", resourceCulture);
            }
        }
        
        internal static string login_ReadConfig {
            get {
                return ResourceManager.GetString("login_ReadConfig", resourceCulture);
            }
        }
        
        internal static string loginPrivate_Answer {
            get {
                return ResourceManager.GetString("loginPrivate_Answer", resourceCulture);
            }
        }
        
        internal static string loginPrivate_CreatePassword {
            get {
                return ResourceManager.GetString("loginPrivate_CreatePassword", resourceCulture);
            }
        }
        
        internal static string loginPrivate_Password {
            get {
                return ResourceManager.GetString("loginPrivate_Password", resourceCulture);
            }
        }
        
        internal static string loginPrivate_Question {
            get {
                return ResourceManager.GetString("loginPrivate_Question", resourceCulture);
            }
        }
        
        internal static string loginPrivate_Understand {
            get {
                return ResourceManager.GetString("loginPrivate_Understand", resourceCulture);
            }
        }
        
        internal static string postMessage_Blocked {
            get {
                return ResourceManager.GetString("postMessage_Blocked", resourceCulture);
            }
        }
        
        internal static string profile_Save {
            get {
                return ResourceManager.GetString("profile_Save", resourceCulture);
            }
        }
        
        internal static string recents_Delete {
            get {
                return ResourceManager.GetString("recents_Delete", resourceCulture);
            }
        }
        
        internal static string searchUser_AddContact {
            get {
                return ResourceManager.GetString("searchUser_AddContact", resourceCulture);
            }
        }
        
        internal static string sendInvite_SendInvite {
            get {
                return ResourceManager.GetString("sendInvite_SendInvite", resourceCulture);
            }
        }
    }
}
