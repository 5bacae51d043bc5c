/*
 * Stores the sharing email account user, default subject and body, and derives the sender address
 * from the user when none has been set.
 */
using System;
using System.Linq;

namespace Helpers.Classes
{
    public class EmailSettings : BaseFieldClass
    {
        public const string DefaultFromEmail = "no-reply@mail.sharing.example";

        #region private variables

        private string _user;
        private string _defaultSubject;
        private string _defaultBody;
        private string _fromEmail;

        #endregion

        public string User
        {
            get { return _user; }
            set { _user = value; NotifyPropertyChanged("User"); }
        }

        public string DefaultSubject
        {
            get { return _defaultSubject; }
            set
            {
                _defaultSubject = value;
                NotifyPropertyChanged("DefaultSubject");
            }
        }
        
        public string DefaultBody
        {
            get { return _defaultBody; }
            set { _defaultBody = value; NotifyPropertyChanged("DefaultBody"); }
        }

        public string FromEmail
        {
            get
            {
                // Null or empty means not yet chosen: the User is used when it contains '@',
                // otherwise the built-in default. The result is cached in the field without a
                // notification, so a later change to User has no effect until FromEmail is set
                // back to null or empty.
                if (String.IsNullOrEmpty(_fromEmail))
                {
                    if (User != null && User.Contains("@"))
                    {
                        _fromEmail = User;
                    }
                    else
                    {
                        _fromEmail = DefaultFromEmail;
                    }
                }
                return _fromEmail;
            }
            set { _fromEmail = value; NotifyPropertyChanged("FromEmail"); }
        }

        public override string ToString()
        {
            return FromEmail;
        }
    }

}
