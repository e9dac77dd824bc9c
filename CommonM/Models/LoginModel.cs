/*
 * Credentials sent as a data contract; DataContractSerializer fills both members without calling
 * the two-argument constructor.
 */
using System.Runtime.Serialization;

namespace CommonM.Models
{
    [DataContract]
    public class LoginModel
    {
        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string Password { get; set; }

        public LoginModel(string login, string password)
        {
            Login = login;
            Password = password;
        }
    }
}
