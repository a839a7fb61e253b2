// Plain stand-in for the framework's sign-in service: a user is signed in only when the certificate
// given equals the password set for that user name in an environment variable of the same name.
using System;

namespace Bravevia.Phoenix.Authentication
{
    public class Authentication
    {
        static readonly Authentication instance = new Authentication();

        public static Authentication Instance
        {
            get { return instance; }
        }

        public PhoenixUser this[string name]
        {
            get { return new PhoenixUser(name); }
        }
    }

    public class PhoenixUser
    {
        readonly string name;

        public PhoenixUser(string name)
        {
            this.name = name;
        }

        public string Certificate { get; set; }

        /// <summary>
        /// With no password set for the user, every certificate is refused.
        /// </summary>
        public bool IsLogin
        {
            get
            {
                string password = Environment.GetEnvironmentVariable(this.name);
                return !string.IsNullOrEmpty(password) && password == this.Certificate;
            }
        }
    }
}
