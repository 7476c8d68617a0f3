/*
 * Abstract base for rule parameters; its protected constructor allows only derived classes to
 * create instances.
 */
namespace OblaTra.BusinessRules
{
    public abstract class BusinessRuleParameter
    {
        protected BusinessRuleParameter()
        {
        }
    }
}
