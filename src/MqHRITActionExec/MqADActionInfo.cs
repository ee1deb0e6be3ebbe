/*
 * Holds the settings for one Active Directory action: the domain and privileged account taken from
 * an LDAP row, and the account details of the user the action works on. Only MqActionCol.Load
 * fills it, and only for actions whose type is the Active Directory type. Every member is a plain
 * property over a protected field, so unset values stay null until assigned.
 */
using ADODB;

using MqCenInt;
using MqCenUtilsNET;
using MqCenX20;
using MqDBTools404;
using MqSQL10;
using MqUtilsNET;

namespace MqHRITActionExec
{
    public class MqADActionInfo
    {
        protected string _domain;

        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        /// <summary>
        /// The privileged name and password come from the users database's tblLDAP row, not from
        /// the action row. When no LDAP row matches, Load sets them to empty strings.
        /// </summary>
        protected string _privilegedUserName;

        public string PrivilegedUserName
        {
            get { return _privilegedUserName; }
            set { _privilegedUserName = value; }
        }
        protected string _privilegedUserPwd;

        public string PrivilegedUserPwd
        {
            get { return _privilegedUserPwd; }
            set { _privilegedUserPwd = value; }
        }
        /// <summary>
        /// UserName and the properties below are copied from the AD_ columns of the action's tblDts
        /// row.
        /// </summary>
        protected string _userName;

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        protected string _password;

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        protected string _ou;

        public string OU
        {
            get { return _ou; }
            set { _ou = value; }
        }
        protected string _groupName;

        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }
        protected string _firstName;

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }
        protected string _lastName;

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }
        protected string _homeDir;

        public string HomeDirectory
        {
            get { return _homeDir; }
            set { _homeDir = value; }
        }
        public MqADActionInfo()
        { }
    }

}
