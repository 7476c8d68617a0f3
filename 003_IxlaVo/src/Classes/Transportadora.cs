/*
 * Looks up the carrier account linked to an order and copies its contact details into the object's
 * properties. A single call to BuscarTransportadoraPedido does all of this. If the order has no
 * matching carrier row, the properties keep their previous values, which are null on a new
 * instance.
 */
using System;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    /// <summary>The carrier of an order (pedi_cont_id_transp, an account).</summary>
    public class Transportadora
    {
        public string Nome { get; set; }
        public string CNPJ { get; set; }
        public string Telefone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string InEs { get; set; }
        public string End { get; set; }

        /// <summary>
        /// Fills the carrier of the order before returning; callers read it on the next line.
        /// </summary>
        public void BuscarTransportadoraPedido(int pediId)
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"SELECT cont_nome_fantasia, cont_razao_social, cont_cnpj_cpf, cont_telefone, cont_fax, cont_email,
                              cont_inscricao_estadual, cont_endereco, cont_numero, cont_bairro, cont_cidade, cont_uf
                              FROM pedido INNER JOIN conta ON (cont_id = pedi_cont_id_transp)
                              WHERE pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id", pediId);
                // GetResult blocks the calling thread until the query finishes, which is why the
                // properties are already set when the method returns.
                var l = dados.GetFirstRow().GetAwaiter().GetResult();
                if (l == null)
                    return;
                // T turns a null or DBNull column into an empty string, so every comparison and
                // concatenation below works on text.
                string T(string c) => l[c] is DBNull || l[c] == null ? string.Empty : l[c].ToString();
                Nome = T("cont_nome_fantasia") != string.Empty ? T("cont_nome_fantasia") : T("cont_razao_social");
                CNPJ = T("cont_cnpj_cpf");
                Telefone = T("cont_telefone");
                Fax = T("cont_fax");
                Email = T("cont_email");
                InEs = T("cont_inscricao_estadual");
                // Example: 'Rua A', '10', an empty bairro, 'Recife' and 'PE' give 'Rua A, 10, ,
                // Recife-PE'. Trim removes only spaces and commas at the ends, so an empty part in
                // the middle still leaves ', ,'.
                End = string.Join(", ", new[] { T("cont_endereco"), T("cont_numero"), T("cont_bairro"), T("cont_cidade") + (T("cont_uf") == string.Empty ? "" : "-" + T("cont_uf")) }).Trim(' ', ',');
            }
        }
    }
}
