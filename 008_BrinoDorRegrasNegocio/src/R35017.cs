/*
 * Checks an order's overall discount against a cap set by the account's segment, unless the
 * session user type is COLABORADOR, who passes at once. The discount is (Σ qty × real price − Σ
 * qty × charged price) / Σ qty × real price × 100. The account is looked up in conta_x_segmento.
 * If the discount is above the segment's cap, the order's pedi_pest_id is set to 10 and a
 * BusinessRuleException reports both percentages. A zero or negative discount, an unknown account,
 * or a segment absent from the table returns true. A missing order or a null discount throws "not
 * found".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    public class R35017 : IBusinessRule<int, bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            // Keys are int? so the nullable segment read from the database can index the table
            // directly.
            Dictionary<int?, decimal> DicDescontoSegmento = new Dictionary<int?, decimal>();

            // Status written to pedi_pest_id when the cap is exceeded.
            int IDStatusEmBloqueio = 10;

            // Equals is called on UserType, so a null UserType throws NullReferenceException.
            if (userSession.UserType.Equals("COLABORADOR")) return true;

            // Segment → maximum discount percent; for example, segment 2 allows up to 15.
            DicDescontoSegmento.Add(1, 10);
            DicDescontoSegmento.Add(2, 15);
            DicDescontoSegmento.Add(3, 20);
            DicDescontoSegmento.Add(4, 25);
            DicDescontoSegmento.Add(5, 10);
            DicDescontoSegmento.Add(6, 25);
            DicDescontoSegmento.Add(7, 22);

            // Worked example: items real 200, charged 170 give (200 − 170) / 200 × 100 = 15%.
            data.Sql = @"SELECT MAX(pedi_cont_id) AS pedi_cont_id,
                    (SUM(peit_qtde * peit_preco_real) - SUM(peit_qtde * peit_preco)) / (SUM(peit_qtde * peit_preco_real)) * 100 as desconto
                    FROM pedido_item
                    LEFT JOIN pedido ON (pedi_id = peit_pedi_id)
                    WHERE pedido_item.excluido=0 AND pedi_id=@pedi_id and pedi_tipo='Pedido'";

            data.AddParameter("@pedi_id", parameter);

            return Task.Run(async () =>
            {
                // The aggregates yield one row even with no matching items, with NULLs, which the
                // DBNull check below catches.
                DataRow Dr = await data.GetDataRowAsync();
                
                if (Dr != null && Dr["desconto"] != DBNull.Value)
                {
                    int ClienteID = Convert.ToInt32((Dr["pedi_cont_id"] == DBNull.Value) ? 0 : Dr["pedi_cont_id"]);
                    // A null discount (no matching items) is handled as not found above.
                    decimal DescontoAplicado = Convert.ToDecimal(Dr["desconto"]);

                    // Only a positive discount with a known account is checked; an order with no
                    // items is reported as not found.
                    if (DescontoAplicado > 0 && ClienteID > 0)
                    {
                        data.Sql = @"SELECT cxse_segm_id FROM conta_x_segmento WHERE cxse_cont_id=@cont_id LIMIT 1";
                        data.AddParameter("cont_id", ClienteID);
                        int? SegmentoDoCliente = await data.GetIntegerAsync();

                        if (SegmentoDoCliente.HasValue && SegmentoDoCliente > 0)
                        {
                            if (DicDescontoSegmento.ContainsKey(SegmentoDoCliente))
                            {
                                // Example: 15% in segment 1 (cap 10) goes past the cap; 15% in
                                // segment 2 (cap 15) does not, since the test is strictly greater.
                                if (DescontoAplicado > DicDescontoSegmento[SegmentoDoCliente])
                                {
                                    data.Sql = @"UPDATE pedido SET pedi_pest_id=@pedi_pest_id WHERE pedi_id=@pedi_id";
                                    data.AddParameter("@pedi_id", parameter);
                                    data.AddParameter("@pedi_pest_id", IDStatusEmBloqueio);
                                    // The status update is carried out before the exception is
                                    // thrown, so the order stays marked even though the caller
                                    // receives an error.
                                    await data.ExecuteQueryAsync();

                                    // N2 formats both percentages with two decimals in the current
                                    // culture.
                                    throw new BusinessRuleException() { UserMessage = string.Format("Limite de desconto máximo  ({0}%) foi alcançado ({1}%). O status do pedido {2} foi alterado.", DicDescontoSegmento[SegmentoDoCliente].ToString("N2"), DescontoAplicado.ToString("N2"), parameter) };
                                }
                            }
                        }
                    }
                    return true;
                }
                throw new BusinessRuleException() { UserMessage = string.Format("O pedido {0} não foi encontrado.", parameter) };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
