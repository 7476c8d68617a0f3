/*
 * Carries a signed-in user's session data as an identity whose name is the token, and converts it
 * to and from JSON text. Json.NET skips the inherited identity members marked JsonIgnore, while
 * Token is still written and is fed back through the constructor's token parameter when FromString
 * reads it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;

namespace OblaTra.Common
{
    public class AuthInfo : GenericIdentity
    {
        public AuthInfo(string token) : base(token)
        {
        }

        /// <summary>
        /// The token is stored as the identity name, so Name and Token always hold the same text.
        /// </summary>
        public string Token => Name;

        public string Schema { get; set; }

        public string UserEmail { get; set; }

        public int CustomerId { get; set; }

        public int UserId { get; set; }

        public string CustomerName { get; set; }

        public string UserName { get; set; }

        public string UserPhone { get; set; }

        public string System { get; set; }

        public int SystemId { get; set; }

        public bool Svd { get; set; }

        public bool Test { get; set; }

        public DateTime? ExpirationDate { get; set; }

		public DateTime? Expiration { get; set; }

		[JsonIgnore]
        public override IEnumerable<Claim> Claims => base.Claims;

        [JsonIgnore]
        public override string Name => base.Name;

        [JsonIgnore]
        public override string AuthenticationType => base.AuthenticationType;

        public override string ToString() => JsonConvert.SerializeObject(this);

        public static AuthInfo FromString(string str) => JsonConvert.DeserializeObject<AuthInfo>(str);
    }
}
