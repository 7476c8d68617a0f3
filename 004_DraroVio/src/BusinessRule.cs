using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using OblaTra.BusinessRules;

namespace DraroVio
{
    /// <summary>
    /// Runs a business rule on the local database with the signed-in user's session.
    /// </summary>
    public static class BusinessRule
    {
        public static O Get<O>(IBusinessRule<O> regra)
        {
            using (var dados = new Data())
                return regra.Get(UserSession.ToBusinessRuleUserSession(), dados);
        }

        public static O Get<O, P>(IBusinessRule<P, O> regra, P parametro)
        {
            using (var dados = new Data())
                return regra.Get(UserSession.ToBusinessRuleUserSession(), dados, parametro);
        }
    }
}
