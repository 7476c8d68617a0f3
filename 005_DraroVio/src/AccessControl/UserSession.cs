/*
 * Exposes the signed-in session's values as static properties, each read straight from
 * Reg.AuthInfo. Every access therefore parses the stored session text again, and every value is
 * null when nobody is signed in. Only CustomerName can be written, and it is saved back through
 * Reg.
 */
using DraroVio;
using OblaTra.BusinessRules;

namespace DraroVio.AccessControl
{
    public static class UserSession
    {
        public static int? CustomerID { get { return Reg.AuthInfo?.CustomerId; } }
        public static int? UserID { get { return Reg.AuthInfo?.UserId; } }
        public static string Schema { get { return Reg.AuthInfo?.Schema; } }
        public static string UserEmail { get { return Reg.AuthInfo?.UserEmail; } }
        public static string Token { get { return Reg.AuthInfo?.Token; } }
        public static string UserName { get { return Reg.AuthInfo?.UserName; } }
        public static string CustomerName 
        { 
            get { return Reg.AuthInfo?.CustomerName; } 
            set
            {
                // Reg.AuthInfo builds a new object on each read, so the parsed copy is changed
                // and then stored back through the setter.
                var authInfo = Reg.AuthInfo;
                // With no stored session the new name is dropped.
                if (authInfo != null)
                {
                    authInfo.CustomerName = value;
                    Reg.AuthInfo = authInfo;
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of five session values for the business-rule layer; UserName and
        /// CustomerName are not carried over.
        /// </summary>
        public static BusinessRuleUserSession ToBusinessRuleUserSession()
        {
            return new BusinessRuleUserSession()
            {
                CustomerId = CustomerID,
                Schema = Schema,
                UserId = UserID,
                UserEmail = UserEmail,
                Token = Token
            };
        }
    }
}
