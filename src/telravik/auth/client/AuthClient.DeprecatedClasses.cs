using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Net;

#pragma warning disable 1591

namespace telravik.auth.client
{
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class GetUsersCompletedEventArgs : OpCompletedEventArgs<UserCollection>
    {
        public User[] Users
        {
            get
            {
                if (Data != null) return Data.User;
                else return null;
            }
        }


        public GetUsersCompletedEventArgs(UserCollection users, HttpStatusCode code, Object userState)
            : base(code, userState)
        {
            this.Data = users;
        }
    }


    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class GetGroupsCompletedEventArgs : OpCompletedEventArgs<GroupCollection>
    {
        public Group[] Groups
        {
            get
            {
                if (Data != null) return Data.Group;
                else return null;
            }
        }

        public GetGroupsCompletedEventArgs(GroupCollection groups, HttpStatusCode code, Object userState)
            : base(code, userState)
        {
            this.Data = groups;
        }
    }


    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class GetPermissionsCompletedEventArgs : OpCompletedEventArgs<PermissionCollection>
    {
        public Permission[] Permissions
        {
            get
            {
                if (Data != null) return Data.Permission;
                else return null;
            }
        }

        public GetPermissionsCompletedEventArgs()
            : base(HttpStatusCode.OK, null)
        {

        }


        public GetPermissionsCompletedEventArgs(PermissionCollection perms, HttpStatusCode code, Object userState)
            : base(code, userState)
        {
            this.Data = perms;
        }
    }


    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class GetAuthDBCompletedEventArgs : OpCompletedEventArgs<AuthDB>
    {
        PermissionCollection _Permissions = null;
        public  Permission[] Permissions
        {
            get
            {
                if (_Permissions != null) return _Permissions.Permission;
                else return null;
            }
        }

        UserCollection _Users = null;
        public User[] Users
        {
            get
            {
                if (_Users != null) return _Users.User;
                else return null;
            }
        }

        GroupCollection _Groups = null;
        public Group[] Groups
        {
            get
            {
                if (_Groups != null) return _Groups.Group;
                else return null;
            }
        }

        public GetAuthDBCompletedEventArgs(AuthDB db, HttpStatusCode code, Object userState)
            : base(code, userState)
        {
            if (db != null)
            {
                _Permissions = db.Permissions;
                _Users = db.Users;
                _Groups = db.Groups;
            }
            this.Code = code;
        }
    }

    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class SetAuthDBCompletedEventArgs : AsyncCompletedEventArgs
    {
        public SetAuthDBCompletedEventArgs(Exception e, HttpStatusCode code, Object userState)
            : base(e, false, userState)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; private set; }
    }

    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class SetUserCompletedEventArgs : AsyncCompletedEventArgs
    {
        public string Username { get; private set; }
		public SetUserCompletedEventArgs(WebException e, HttpStatusCode code, string username, Object userState)
            : base(e, false, userState)
        {
            Username = username;
            Code = code;
        }

        public HttpStatusCode Code { get; private set; }
	}

    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class GetUserGroupsCompletedEventArgs : AsyncCompletedEventArgs
    {
        public string Username { get; private set; }
		public GetUserGroupsCompletedEventArgs(Exception e, HttpStatusCode code, string username, Group[] groups, Object userState)
            : base(e, false, userState)
        {
            Username = username;
            Code = code;
            Groups = groups;
        }

        public HttpStatusCode Code { get; private set; }
		
		public Group[] Groups { get; private set; }
	}



    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName="Permissions", IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class PermissionStringSequence {

        private System.Collections.Generic.List<string> permissionField = new System.Collections.Generic.List<string>();

        [System.Xml.Serialization.XmlElementAttribute("Permission")]
        public string[] _Permission {
            get {
                return this.permissionField.ToArray();
            }
            set {
                this.permissionField.Clear();
                if ((value != null)) {
                    this.permissionField.AddRange(value);
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public System.Collections.Generic.List<string> Permission {
            get {
                return this.permissionField;
            }
            set {
                this.permissionField.Clear();
                if ((value != null)) {
                    this.permissionField.AddRange(value);
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class User : Principal {
        
        private string passwordHashField;
        
        private PermissionStringSequence permissionsField;
        
        private string commentsField;
        
        private long lastChangedField;
        
        public string PasswordHash {
            get {
                return this.passwordHashField;
            }
            set {
                if ((this.passwordHashField != value)) {
                    this.passwordHashField = value;
                    this.OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("PasswordHash"));
                }
            }
        }
        
        public PermissionStringSequence Permissions {
            get {
                return this.permissionsField;
            }
            set {
                if ((this.permissionsField != value)) {
                    this.permissionsField = value;
                    this.OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Permissions"));
                }
            }
        }
        
        public string Comments {
            get {
                return this.commentsField;
            }
            set {
                if ((this.commentsField != value)) {
                    this.commentsField = value;
                    this.OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Comments"));
                }
            }
        }
        
        public long LastChanged {
            get {
                return this.lastChangedField;
            }
            set {
                if ((this.lastChangedField != value)) {
                    this.lastChangedField = value;
                    this.OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LastChanged"));
                }
            }
        }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class Permission : Principal {
    }

    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class Principal : System.ComponentModel.INotifyPropertyChanged {

        private string nameField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                if ((this.nameField != value)) {
                    this.nameField = value;
                    this.OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Name"));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null)) {
                handler(sender, e);
            }
        }
    }


    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class Group : Principal {

        private string[] usersField;

        /// <summary>
        /// The names of the users in this group.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("User")]
        public string[] Users {
            get {
                return this.usersField;
            }
            set {
                if ((this.usersField != value)) {
                    this.usersField = value;
                    this.OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Users"));
                }
            }
        }
    }


    [System.Xml.Serialization.XmlRootAttribute(ElementName="Users", IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class UserCollection {

        [System.Xml.Serialization.XmlElementAttribute("User")]
        public User[] User { get; set; }
    }


    [System.Xml.Serialization.XmlRootAttribute(ElementName="Groups", IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class GroupCollection {

        [System.Xml.Serialization.XmlElementAttribute("Group")]
        public Group[] Group { get; set; }
    }


    [System.Xml.Serialization.XmlRootAttribute(ElementName="Permissions", IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class PermissionCollection {

        [System.Xml.Serialization.XmlElementAttribute("Permission")]
        public Permission[] Permission { get; set; }
    }


    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    [Obsolete("niauthclient.dll is deprecated. Use NationalInstruments.Security.Authentication.Client.dll instead")]
    public class AuthDB {

        public UserCollection Users { get; set; }

        public GroupCollection Groups { get; set; }

        public PermissionCollection Permissions { get; set; }
    }

}
