/*
 * Finds the carrier on the customer's newest order with a given industry, newest by
 * pedi_data_cadastro with LIMIT 1, and returns its id. No order, or an order without a carrier,
 * comes back as 0.
 */
using System;
using OblaTra.BusinessRules;
using OblaTra.Client;
using System.Threading.Tasks;

namespace BrinoDor.RegrasNegocio
{
    public class R35015Parametro
    {
        public int IDCliente { get; set; }
        public int IDIndustria { get; set; }
    }

    public class R35015 : IBusinessRule<R35015Parametro, int>
    {
        public int Get(BusinessRuleUserSession userSession, IData data, R35015Parametro parameter)
        {
            data.Sql = @"SELECT pedi_cont_id_transp FROM pedido
                        WHERE pedi_cont_id = @pedi_cont_id AND pedi_forn_id = @pedi_forn_id
                        ORDER BY pedi_data_cadastro DESC
                        LIMIT 1";
            data.AddParameter("@pedi_cont_id", parameter.IDCliente);
            data.AddParameter("@pedi_forn_id", parameter.IDIndustria);
            return Task.Run(async () =>
            {
                var IdTransportadora = await data.GetIntegerAsync();
                try
                {
                    // A null result converts to 0, and the catch maps any conversion failure to 0
                    // too, so 0 stands for every case without a usable id.
                    return Convert.ToInt32(IdTransportadora);
                }
                catch { return 0; }
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
