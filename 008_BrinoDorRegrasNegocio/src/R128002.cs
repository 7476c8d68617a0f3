/*
 * Computes an order's commission base by the formula number stored in
 * pedido.pedi_base_calculo_comissao. A first query reads that number, the switch replaces data.Sql
 * with the matching aggregate over the order's items, and a second query returns the amount, or
 * null when no formula applies. R128001 calls it on its own IData, so the data.Sql set here
 * overwrites the caller's.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    public class R128002 : IBusinessRule<int, decimal?>
    {
        /// <summary>
        /// parameter is the order's pedi_id; the session supplies only the customer id used by
        /// formulas 5 to 8.
        /// </summary>
        public decimal? Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            data.Sql = "SELECT pedi_base_calculo_comissao FROM pedido WHERE pedi_id=@pedi_id";
            data.AddParameter("@pedi_id", parameter);

            decimal? retorno = Task.Run(async () =>
            {
                // The stored type selects the formula; a null or unlisted value gives no base.
                var tipoBC = await data.GetDecimalAsync();
                switch (tipoBC)
                {
                    // Formula 1 subtracts the order's discount from the sum of price times
                    // quantity over its items.
                    case 1: //Descontos
                        data.Sql = @"SELECT SUM(peit_preco * peit_qtde) - pedi_desconto
                                    FROM pedido_item
                                    LEFT JOIN pedido ON pedi_id = peit_pedi_id
                                    WHERE pedi_id=@pedi_id";
                        break;

                    case 2: //Bruto
                        data.Sql = @"SELECT SUM(peit_preco * peit_qtde)
                                    FROM pedido_item
                                    LEFT JOIN pedido ON pedi_id = peit_pedi_id
                                    WHERE pedi_id=@pedi_id";
                        break;

                    case 3: //Bruto + Frete - Desconto
                        data.Sql = @"SELECT SUM(peit_preco * peit_qtde) - pedi_desconto + pedi_frete_valor
                                    FROM pedido_item
                                    LEFT JOIN pedido ON pedi_id = peit_pedi_id
                                    WHERE pedi_id=@pedi_id";
                        break;
                    // Formula 4 runs the same query as formula 3, so both give items plus freight
                    // minus discount.
                    case 4:
                        data.Sql = @"SELECT SUM(peit_preco * peit_qtde) - pedi_desconto + pedi_frete_valor
                                    FROM pedido_item
                                    LEFT JOIN pedido ON pedi_id = peit_pedi_id
                                    WHERE pedi_id=@pedi_id";
                        break;
                    case 5:
                        // Formula 5 sums items with IPI and ST but applies neither discount nor
                        // freight. Per item, with g as price times quantity, IPI is g times
                        // peit_ipi/100, and ST is taken either on g plus IPI or on g alone; the
                        // order's pedi_calcular_st_sobre_ipi decides, and only when it is null
                        // does the customer's clie_st_com_ipi decide. Example: g 100 with IPI 10
                        // and ST 20 percent gives 10 + 22 + 100 = 132 with ST on IPI, or 10 + 20 +
                        // 100 = 130 without.
                        data.Sql = @"SELECT  SUM(CASE WHEN pedi_calcular_st_sobre_ipi IS NULL THEN
          	                                    CASE WHEN clie_st_com_ipi THEN 
            	                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
			                                    ELSE 
        		                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
    	                                    ELSE 
    		                                    CASE WHEN pedi_calcular_st_sobre_ipi THEN 
        		                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
        	                                    ELSE 
            	                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
                                            END)
                                    FROM pedido_item
                                    LEFT JOIN pedido ON (pedi_id = peit_pedi_id)
                                    LEFT JOIN public.cliente ON (clie_id=@clie_id)
                                    WHERE pedi_id=@pedi_id";
                        // The cliente row joined is the session customer's, matched by @clie_id
                        // rather than through the order, so clie_st_com_ipi comes from that
                        // customer.
                        data.AddParameter("@clie_id", userSession.CustomerId);
                        break;
                    // Formula 6 is the formula-5 total minus the order discount; the 132 example
                    // with a discount of 12 gives 120.
                    case 6: //ST + Descontos
                        data.Sql = @"SELECT  SUM(CASE WHEN pedi_calcular_st_sobre_ipi IS NULL THEN
          	                                    CASE WHEN clie_st_com_ipi THEN 
            	                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
			                                    ELSE 
        		                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
    	                                    ELSE 
    		                                    CASE WHEN pedi_calcular_st_sobre_ipi THEN 
        		                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
        	                                    ELSE 
            	                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
                                            END)
                                    - pedi_desconto
                                    FROM pedido_item
                                    LEFT JOIN pedido ON (pedi_id = peit_pedi_id)
                                    LEFT JOIN public.cliente ON (clie_id=@clie_id)
                                    WHERE pedi_id=@pedi_id";
                        data.AddParameter("@clie_id", userSession.CustomerId);
                        break;
                    // With the 132 example, freight 8 and discount 12, this gives 132 + 8 - 12 =
                    // 128.
                    case 7: //ST + Descontos + Frete
                        data.Sql = @"SELECT  SUM(CASE WHEN pedi_calcular_st_sobre_ipi IS NULL THEN
          	                                    CASE WHEN clie_st_com_ipi THEN 
            	                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
			                                    ELSE 
        		                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
    	                                    ELSE 
    		                                    CASE WHEN pedi_calcular_st_sobre_ipi THEN 
        		                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
        	                                    ELSE 
            	                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
                                            END)
                                            + pedi_frete_valor - pedi_desconto
                                    FROM pedido_item
                                    LEFT JOIN pedido ON (pedi_id = peit_pedi_id)
                                    LEFT JOIN public.cliente ON (clie_id=@clie_id)
                                    WHERE pedi_id=@pedi_id";
                        data.AddParameter("@clie_id", userSession.CustomerId);
                        break;
                    // Formula 8 subtracts both freight and discount from the formula-5 total: 132
                    // - 8 - 12 = 112.
                    case 8:
                        data.Sql = @"SELECT  SUM(CASE WHEN pedi_calcular_st_sobre_ipi IS NULL THEN
          	                                    CASE WHEN clie_st_com_ipi THEN 
            	                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
			                                    ELSE 
        		                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
    	                                    ELSE 
    		                                    CASE WHEN pedi_calcular_st_sobre_ipi THEN 
        		                                    (((peit_preco * peit_qtde) * peit_ipi/100) + (peit_preco * peit_qtde)) * peit_st/100 + (peit_preco * peit_qtde)
        	                                    ELSE 
            	                                    ((peit_preco * peit_qtde) * peit_ipi/100) + ((peit_preco * peit_qtde) * peit_st/100) + (peit_preco * peit_qtde) END
                                            END)
                                            - pedi_frete_valor - pedi_desconto
                                    FROM pedido_item
                                    LEFT JOIN pedido ON (pedi_id = peit_pedi_id)
                                    LEFT JOIN public.cliente ON (clie_id=@clie_id)
                                    WHERE pedi_id=@pedi_id";
                        data.AddParameter("@clie_id", userSession.CustomerId);
                        break;
                    // Formula 9 is the plain items total minus freight and discount, with no IPI
                    // or ST.
                    case 9:
                        data.Sql = @"SELECT SUM(peit_preco * peit_qtde) - pedi_frete_valor - pedi_desconto
                                    FROM pedido_item
                                    LEFT JOIN pedido ON pedi_id = peit_pedi_id
                                    WHERE pedi_id=@pedi_id";
                        break;
                    // Returning here skips the second query and the parameter added below.
                    default:
                        return null;
                }
                // Added after the switch so that every case gets the order id.
                data.AddParameter("@pedi_id", parameter);
                // The amount comes back unrounded; R128001 turns a null result into 0.
                decimal? valor = await data.GetDecimalAsync();
                return valor;
            }).ConfigureAwait(true).GetAwaiter().GetResult();
            return retorno;
        }
    }
}
