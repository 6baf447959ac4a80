namespace ZenleRa.Globalization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SelmeviaDictionary {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SelmeviaDictionary() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZenleRa.Globalization.SelmeviaDictionary", typeof(SelmeviaDictionary).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string chatMessage_Send {
            get {
                return ResourceManager.GetString("chatMessage_Send", resourceCulture);
            }
        }
        
        public static string chatMessage_Upload {
            get {
                return ResourceManager.GetString("chatMessage_Upload", resourceCulture);
            }
        }
        
        public static string confirm_DeleteChat {
            get {
                return ResourceManager.GetString("confirm_DeleteChat", resourceCulture);
            }
        }
        
        public static string confirm_DeleteContact {
            get {
                return ResourceManager.GetString("confirm_DeleteContact", resourceCulture);
            }
        }
        
        public static string confirm_DeleteMessage {
            get {
                return ResourceManager.GetString("confirm_DeleteMessage", resourceCulture);
            }
        }
        
        public static string confirm_PrivateMessages {
            get {
                return ResourceManager.GetString("confirm_PrivateMessages", resourceCulture);
            }
        }
        
        public static string confirm_Title {
            get {
                return ResourceManager.GetString("confirm_Title", resourceCulture);
            }
        }
        
        public static string contactDetails_ChatSelmevia {
            get {
                return ResourceManager.GetString("contactDetails_ChatSelmevia", resourceCulture);
            }
        }
        
        public static string contactDetails_Invite {
            get {
                return ResourceManager.GetString("contactDetails_Invite", resourceCulture);
            }
        }
        
        public static string contactDetails_ProfileFacebook {
            get {
                return ResourceManager.GetString("contactDetails_ProfileFacebook", resourceCulture);
            }
        }
        
        public static string contactDetails_ProfileTwitter {
            get {
                return ResourceManager.GetString("contactDetails_ProfileTwitter", resourceCulture);
            }
        }
        
        public static string contacts_Add {
            get {
                return ResourceManager.GetString("contacts_Add", resourceCulture);
            }
        }
        
        public static string contacts_AddFirstContact {
            get {
                return ResourceManager.GetString("contacts_AddFirstContact", resourceCulture);
            }
        }
        
        public static string contacts_Block {
            get {
                return ResourceManager.GetString("contacts_Block", resourceCulture);
            }
        }
        
        public static string contacts_CancelEdit {
            get {
                return ResourceManager.GetString("contacts_CancelEdit", resourceCulture);
            }
        }
        
        public static string contacts_Delete {
            get {
                return ResourceManager.GetString("contacts_Delete", resourceCulture);
            }
        }
        
        public static string contacts_Edit {
            get {
                return ResourceManager.GetString("contacts_Edit", resourceCulture);
            }
        }
        
        public static string contacts_Invite {
            get {
                return ResourceManager.GetString("contacts_Invite", resourceCulture);
            }
        }
        
        public static string contacts_InviteFirstContact {
            get {
                return ResourceManager.GetString("contacts_InviteFirstContact", resourceCulture);
            }
        }
        
        public static string contacts_NoResults {
            get {
                return ResourceManager.GetString("contacts_NoResults", resourceCulture);
            }
        }
        
        public static string contacts_Not_Private {
            get {
                return ResourceManager.GetString("contacts_Not_Private", resourceCulture);
            }
        }
        
        public static string contacts_Private {
            get {
                return ResourceManager.GetString("contacts_Private", resourceCulture);
            }
        }
        
        public static string contacts_Unlock {
            get {
                return ResourceManager.GetString("contacts_Unlock", resourceCulture);
            }
        }
        
        public static string file_Close {
            get {
                return ResourceManager.GetString("file_Close", resourceCulture);
            }
        }
        
        public static string file_DownloadTitle {
            get {
                return ResourceManager.GetString("file_DownloadTitle", resourceCulture);
            }
        }
        
        public static string file_Save {
            get {
                return ResourceManager.GetString("file_Save", resourceCulture);
            }
        }
        
        public static string fileDownload_Dowloading {
            get {
                return ResourceManager.GetString("fileDownload_Dowloading", resourceCulture);
            }
        }
        
        public static string fileUpload_Uploading {
            get {
                return ResourceManager.GetString("fileUpload_Uploading", resourceCulture);
            }
        }
        
        public static string listMessages_Cancel {
            get {
                return ResourceManager.GetString("listMessages_Cancel", resourceCulture);
            }
        }
        
        public static string listMessages_Delete {
            get {
                return ResourceManager.GetString("listMessages_Delete", resourceCulture);
            }
        }
        
        public static string listMessages_Edit {
            get {
                return ResourceManager.GetString("listMessages_Edit", resourceCulture);
            }
        }
        
        public static string listMessages_Private {
            get {
                return ResourceManager.GetString("listMessages_Private", resourceCulture);
            }
        }
        
        public static string listMessages_SelectAll {
            get {
                return ResourceManager.GetString("listMessages_SelectAll", resourceCulture);
            }
        }
        
        public static string login_Automatic {
            get {
                return ResourceManager.GetString("login_Automatic", resourceCulture);
            }
        }
        
        public static string login_AutomaticToolTip {
            get {
                return ResourceManager.GetString("login_AutomaticToolTip", resourceCulture);
            }
        }
        
        public static string login_Forgot {
            get {
                return ResourceManager.GetString("login_Forgot", resourceCulture);
            }
        }
        
        public static string login_Go {
            get {
                return ResourceManager.GetString("login_Go", resourceCulture);
            }
        }
        
        public static string login_Password {
            get {
                return ResourceManager.GetString("login_Password", resourceCulture);
            }
        }
        
        public static string login_SignUp {
            get {
                return ResourceManager.GetString("login_SignUp", resourceCulture);
            }
        }
        
        public static string login_SignUpToolTip {
            get {
                return ResourceManager.GetString("login_SignUpToolTip", resourceCulture);
            }
        }
        
        public static string login_Title {
            get {
                return ResourceManager.GetString("login_Title", resourceCulture);
            }
        }
        
        public static string login_User {
            get {
                return ResourceManager.GetString("login_User", resourceCulture);
            }
        }
        
        public static string login_UserToolTip {
            get {
                return ResourceManager.GetString("login_UserToolTip", resourceCulture);
            }
        }
        
        public static string loginPrivate_Answer {
            get {
                return ResourceManager.GetString("loginPrivate_Answer", resourceCulture);
            }
        }
        
        public static string loginPrivate_Cancel {
            get {
                return ResourceManager.GetString("loginPrivate_Cancel", resourceCulture);
            }
        }

        public static string loginPrivate_Go {
            get {
                return ResourceManager.GetString("loginPrivate_Go", resourceCulture);
            }
        }
        
        public static string loginPrivate_Password {
            get {
                return ResourceManager.GetString("loginPrivate_Password", resourceCulture);
            }
        }
        
        public static string loginPrivate_PasswordVerify {
            get {
                return ResourceManager.GetString("loginPrivate_PasswordVerify", resourceCulture);
            }
        }
        
        public static string loginPrivate_Question {
            get {
                return ResourceManager.GetString("loginPrivate_Question", resourceCulture);
            }
        }
        
        public static string loginPrivate_Title {
            get {
                return ResourceManager.GetString("loginPrivate_Title", resourceCulture);
            }
        }
        
        public static string loginPrivate_Understand {
            get {
                return ResourceManager.GetString("loginPrivate_Understand", resourceCulture);
            }
        }
        
        public static string loginPrivate_Warning {
            get {
                return ResourceManager.GetString("loginPrivate_Warning", resourceCulture);
            }
        }
        
        public static string loginPrivate_WarningTitle {
            get {
                return ResourceManager.GetString("loginPrivate_WarningTitle", resourceCulture);
            }
        }
        
        public static string main_tab_Contacts {
            get {
                return ResourceManager.GetString("main_tab_Contacts", resourceCulture);
            }
        }
        
        public static string main_tab_More {
            get {
                return ResourceManager.GetString("main_tab_More", resourceCulture);
            }
        }
        
        public static string main_tab_Recents {
            get {
                return ResourceManager.GetString("main_tab_Recents", resourceCulture);
            }
        }
        
        public static string messageStatus_Pushed {
            get {
                return ResourceManager.GetString("messageStatus_Pushed", resourceCulture);
            }
        }
        
        public static string messageStatus_Read {
            get {
                return ResourceManager.GetString("messageStatus_Read", resourceCulture);
            }
        }
        
        public static string messageStatus_Sent {
            get {
                return ResourceManager.GetString("messageStatus_Sent", resourceCulture);
            }
        }
        
        public static string messageTo_Cancel {
            get {
                return ResourceManager.GetString("messageTo_Cancel", resourceCulture);
            }
        }
        
        public static string messageTo_Contacts {
            get {
                return ResourceManager.GetString("messageTo_Contacts", resourceCulture);
            }
        }
        
        public static string messageTo_SelmeviaUsers {
            get {
                return ResourceManager.GetString("messageTo_SelmeviaUsers", resourceCulture);
            }
        }
        
        public static string messageTo_To {
            get {
                return ResourceManager.GetString("messageTo_To", resourceCulture);
            }
        }
        
        public static string more_Logout {
            get {
                return ResourceManager.GetString("more_Logout", resourceCulture);
            }
        }
        
        public static string more_PrivateModeOff {
            get {
                return ResourceManager.GetString("more_PrivateModeOff", resourceCulture);
            }
        }
        
        public static string more_PrivateModeOn {
            get {
                return ResourceManager.GetString("more_PrivateModeOn", resourceCulture);
            }
        }
        
        public static string more_Profile {
            get {
                return ResourceManager.GetString("more_Profile", resourceCulture);
            }
        }
        
        public static string profile_Cancel {
            get {
                return ResourceManager.GetString("profile_Cancel", resourceCulture);
            }
        }
        
        public static string profile_Name {
            get {
                return ResourceManager.GetString("profile_Name", resourceCulture);
            }
        }
        
        public static string profile_Phone {
            get {
                return ResourceManager.GetString("profile_Phone", resourceCulture);
            }
        }
        
        public static string profile_Save {
            get {
                return ResourceManager.GetString("profile_Save", resourceCulture);
            }
        }
        
        public static string profile_Saved {
            get {
                return ResourceManager.GetString("profile_Saved", resourceCulture);
            }
        }
        
        public static string profile_Saving {
            get {
                return ResourceManager.GetString("profile_Saving", resourceCulture);
            }
        }
        
        public static string profile_Title {
            get {
                return ResourceManager.GetString("profile_Title", resourceCulture);
            }
        }
        
        public static string recents_CancelEdit {
            get {
                return ResourceManager.GetString("recents_CancelEdit", resourceCulture);
            }
        }
        
        public static string recents_Delete {
            get {
                return ResourceManager.GetString("recents_Delete", resourceCulture);
            }
        }
        
        public static string recents_Edit {
            get {
                return ResourceManager.GetString("recents_Edit", resourceCulture);
            }
        }
        
        public static string recents_FirstMessage {
            get {
                return ResourceManager.GetString("recents_FirstMessage", resourceCulture);
            }
        }
        
        public static string recents_New {
            get {
                return ResourceManager.GetString("recents_New", resourceCulture);
            }
        }
        
        public static string recents_NoResults {
            get {
                return ResourceManager.GetString("recents_NoResults", resourceCulture);
            }
        }
        
        public static string searchContacts_Hint {
            get {
                return ResourceManager.GetString("searchContacts_Hint", resourceCulture);
            }
        }
        
        public static string searchs_NoResults {
            get {
                return ResourceManager.GetString("searchs_NoResults", resourceCulture);
            }
        }
        
        public static string searchUser_AddContact {
            get {
                return ResourceManager.GetString("searchUser_AddContact", resourceCulture);
            }
        }
        
        public static string searchUser_Cancel {
            get {
                return ResourceManager.GetString("searchUser_Cancel", resourceCulture);
            }
        }
        
        public static string searchUser_Name {
            get {
                return ResourceManager.GetString("searchUser_Name", resourceCulture);
            }
        }
        
        public static string searchUser_SearchHint {
            get {
                return ResourceManager.GetString("searchUser_SearchHint", resourceCulture);
            }
        }
        
        public static string sendInvite_Cancel {
            get {
                return ResourceManager.GetString("sendInvite_Cancel", resourceCulture);
            }
        }
        
        public static string sendInvite_Email {
            get {
                return ResourceManager.GetString("sendInvite_Email", resourceCulture);
            }
        }
        
        public static string sendInvite_EmailMessage {
            get {
                return ResourceManager.GetString("sendInvite_EmailMessage", resourceCulture);
            }
        }
        
        public static string sendInvite_EmailToolTip {
            get {
                return ResourceManager.GetString("sendInvite_EmailToolTip", resourceCulture);
            }
        }
        
        public static string sendInvite_InviteSended {
            get {
                return ResourceManager.GetString("sendInvite_InviteSended", resourceCulture);
            }
        }
        
        public static string sendInvite_SendInvite {
            get {
                return ResourceManager.GetString("sendInvite_SendInvite", resourceCulture);
            }
        }
        
        public static string sendInvite_Title {
            get {
                return ResourceManager.GetString("sendInvite_Title", resourceCulture);
            }
        }
        
        public static string signUp_Title {
            get {
                return ResourceManager.GetString("signUp_Title", resourceCulture);
            }
        }
        
        public static string user_Add {
            get {
                return ResourceManager.GetString("user_Add", resourceCulture);
            }
        }
    }
}
