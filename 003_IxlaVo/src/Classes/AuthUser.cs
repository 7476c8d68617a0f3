/*
 * Extends AuthInfo with a password and UI members for a saved login. ToAuthUser copies session
 * fields from another AuthInfo and stores the given password. ToAuthInfo rebuilds a plain AuthInfo
 * that uses this instance's token. The constructor binds the Logar and Apagar commands to Loga and
 * Apaga.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;
using OblaTra.Common;

namespace IxlaVo.Classes
{
    public class AuthUser : AuthInfo
    {
        public AuthUser(string token) : base(token)
        {
            Logar = new Command(async () => await Loga());
            Apagar = new Command(async () => await Apaga());
        }
        public string Password { get; set; }

        /// <summary>
        /// JsonIgnore keeps the page, the commands and the icons out of serialized JSON, so only
        /// the login data is written.
        /// </summary>
        [JsonIgnore]
        public Acesso Page { get; set; }

        [JsonIgnore]
        public Command Logar { get; set; }

        [JsonIgnore]
        public Command Apagar { get; set; }

        /// <summary>
        /// Expression-bodied, so a new image is requested on every read.
        /// </summary>
        [JsonIgnore]
        public ImageSource IconeLogin => FontAwesome.Get("\uF2F6", Color.Black);

        [JsonIgnore]
        public ImageSource IconeDelete => FontAwesome.Get("\uF2ED", Color.Black);

        /// <summary>
        /// Token is not copied, so this user keeps the token that was passed to its constructor.
        /// </summary>
        public void ToAuthUser(AuthInfo AuthInfo, string Senha)
        {
            CustomerId = AuthInfo.CustomerId;
            Expiration = AuthInfo.Expiration;
            Schema = AuthInfo.Schema;
            UserEmail = AuthInfo.UserEmail;
            UserId = AuthInfo.UserId;
            UserName = AuthInfo.UserName;
            UserPhone = AuthInfo.UserPhone;
            CustomerName = AuthInfo.CustomerName;
            System = AuthInfo.System;
            SystemId = AuthInfo.SystemId;
            Svd = AuthInfo.Svd;
            Password = Senha;
        }

        public async Task Loga()
        {
        }

        public async Task Apaga()
        {
        }

        public AuthInfo ToAuthInfo()
        {
            // Password is not carried over, so the returned AuthInfo holds only session data under
            // this instance's token.
            return new AuthInfo(Token)
            {
                CustomerId = CustomerId,
                Expiration = Expiration,
                Schema = Schema,
                UserEmail = UserEmail,
                UserId = UserId,
                UserName = UserName,
                UserPhone = UserPhone,
                CustomerName = CustomerName,
                System = System,
                Svd = Svd,
                SystemId = SystemId
            };
        }
    }
}
