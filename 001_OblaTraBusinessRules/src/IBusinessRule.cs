/*
 * Two rule contracts that compute an O from a session and data, the second also taking a parameter
 * P.
 */
namespace OblaTra.BusinessRules
{
    public interface IBusinessRule<O>
    {
        O Get(BusinessRuleUserSession userSession, IData data);
    }

    public interface IBusinessRule<P, O>
    {
        O Get(BusinessRuleUserSession userSession, IData data, P parameter);
    }
}
