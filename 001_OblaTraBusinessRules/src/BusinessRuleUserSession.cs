/*
 * Mutable bag of per-user session values handed to the rule Get methods, with nullable ids
 * allowing absent values.
 */
namespace OblaTra.BusinessRules
{
    public class BusinessRuleUserSession
    {
        public int? CustomerId { get; set; }
        public int? UserId { get; set; }
        public string UserEmail { get; set; }
        public string Schema { get; set; }
        public string UserType { get; set; }
        public string Token { get; set; }
    }
}
