/*
 * Loads the header details of one order into string properties through the Data class.
 * carregarInformacoes runs a single query that joins the order with its customer, carrier,
 * industry, seller and buyer records. It then copies selected columns into the properties,
 * converting each one to text. Until that query completes, or when no row matches, the properties
 * keep their earlier values, which are null on a new instance.
 */
using System;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    public class InformacoesPedido
    {
        public String CompradorNome { get; set; }
        public String Transportadora { get; set; }
        /// <summary>
        /// Dates, discounts and the dollar rate are kept as whatever text ToString produces for the
        /// column, not parsed, so their format follows the stored value.
        /// </summary>
        public String DataFatura { get; set; }
        public String DataEmissao { get; set; }
        public String TipoFrete { get; set; }
        public String CotacaoDolar { get; set; }
        public String Endereco { get; set; }
        public String EnderecoEntrega { get; set; }
        public String EnderecoCombranca { get; set; }
        public String Nota { get; set; }
        public String CondicaoPagamaento { get; set; }
        public String DescontoEncadeado { get; set; }
        public String Desconto { get; set; }
        public String Acrescimo { get; set; }
        public String Industria { get; set; }
        public String Vendedor { get; set; }
        public String OrdemCompra { get; set; }
        public String NumeroRepresentada { get; set; }
        public String ObservacaoPrivada { get; set; }
        public String Observacao { get; set; }

        /// <summary>
        /// Declared async void, so the caller gets control back at the first await and cannot wait
        /// for completion. Read the properties only after the query has finished. Exceptions from
        /// the query or from a missing column are not caught here.
        /// </summary>
        public async void carregarInformacoes(int pedi_id)
        {


            using (Data data = new Data())
            {

                // Customer (c), carrier (t) and industry (f) all come from conta under different
                // aliases, which is why their columns are renamed with the clie_, trans_ and indu_
                // prefixes. The seller join is INNER, so an order whose ys_cola_id matches no
                // colaborador returns no row at all. The other joins are LEFT and only leave their
                // own columns empty.
                string str_sql = @"SELECT pedido.*,c.cont_suframa as cont_suframa, c.cont_endereco_entrega AS cont_endereco_entrega, c.cont_endereco_cobranca AS cont_endereco_cobranca, f.cont_casas_decimais AS casas_decimais, comprador.cola_email2 AS comprador_email, comprador.cola_nome as comprador_nome, 
                                    c.cont_razao_social as clie_razao_social, c.cont_nome_fantasia as clie_nome_fantasia, c.cont_endereco as clie_endereco, c.cont_numero as clie_numero, c.cont_bairro as clie_bairro, c.cont_cep as clie_cep, c.cont_cidade as clie_cidade, c.cont_uf as clie_uf, c.cont_pais as clie_pais,
                                    c.cont_telefone2 as clie_telefone2, c.cont_info_bancaria as clie_info_banc, c.cont_info_comercial as clie_info_com, c.cont_cnpj_cpf as clie_cnpj, c.cont_inscricao_estadual as clie_ie, c.cont_email as clie_email, c.cont_fax as clie_fax, c.cont_obs as clie_obs, c.cont_telefone as clie_telefone, c.cont_suframa as clie_suframa, c.cont_inscricao_municipal as clie_im, c.cont_email_nfe as clie_email_nfe, 
                                    f.cont_razao_social as indu_razao_social, f.cont_inscricao_estadual as indu_ie, v.cola_nome,
                                    t.cont_razao_social as trans_razao_social, t.cont_telefone as trans_telefone, t.cont_email as trans_email, t.cont_fax as trans_fax, t.cont_cnpj_cpf as trans_cnpj, t.cont_inscricao_estadual as trans_ie, t.cont_endereco as trans_endereco, t.cont_numero as trans_numero, t.cont_bairro as trans_bairro, t.cont_cep as trans_cep, t.cont_cidade as trans_cidade, t.cont_uf as trans_uf, t.cont_pais as trans_pais 
                                    FROM pedido
                                    LEFT JOIN conta AS c ON (c.cont_id = pedi_cont_id)
                                    LEFT JOIN conta AS t ON (t.cont_id= pedi_cont_id_transp)
                                    LEFT JOIN conta AS f ON (f.cont_id= pedi_forn_id)
                                    LEFT JOIN pedido_status ON (pedi_pest_id= pest_id)
                                    INNER JOIN colaborador AS v ON (pedido.ys_cola_id = v.cola_id)
                                    LEFT JOIN colaborador AS comprador ON (comprador.cola_id = pedi_cola_id) 
                                    WHERE pedi_id=@pedi_id";

                data.Sql = str_sql;

                // The id is bound as a parameter instead of being written into the SQL text.
                data.AddParameter("@pedi_id", pedi_id);

                var row = await data.GetFirstRow();
               
                // With no row nothing is assigned, so every property stays as it was.
                if (row != null)
                {
                    this.CompradorNome = row["comprador_nome"].ToString();
                    this.Transportadora = row["trans_razao_social"].ToString();
                    this.DataFatura = row["pedi_data_fatura"].ToString();
                    this.DataEmissao = row["pedi_data_cadastro"].ToString();
                    this.TipoFrete = row["pedi_frete"].ToString();
                    this.CotacaoDolar = row["pedi_dolar"].ToString();

                    // Joins the customer's street, number, district, city, state, country and
                    // postal code with single spaces. An empty part still adds its separator: for
                    // example, street "Rua A", number "" and district "Centro" give "Rua A
                    // Centro" followed by the rest.
                    this.Endereco = row["clie_endereco"].ToString() + " " + row["clie_numero"].ToString() + " " + row["clie_bairro"].ToString() + " " + row["clie_cidade"].ToString() + " " + row["clie_uf"].ToString() + " " + row["clie_pais"].ToString() + " " + row["clie_cep"].ToString();
                    
                    this.Nota = row["pedi_nf"].ToString();
                    this.CondicaoPagamaento = row["pedi_condicao"].ToString();
                    // Delivery and billing addresses come from the order's own columns, not from
                    // the customer's cont_endereco_entrega and cont_endereco_cobranca, even though
                    // the query selects both.
                    this.EnderecoEntrega = row["pedi_endereco_entrega"].ToString();
                    this.EnderecoCombranca = row["pedi_endereco_cobranca"].ToString();

                    this.DescontoEncadeado = row["pedi_desconto_encadeado"].ToString();
                    this.Desconto = row["pedi_desconto"].ToString();
                    this.Acrescimo = row["pedi_acrescimo"].ToString();

                    // cola_nome is the seller's name from the v alias. The buyer's name was read
                    // earlier through the comprador_nome alias.
                    this.Vendedor = row["cola_nome"].ToString();
                    this.Industria = row["indu_razao_social"].ToString();

                    this.Observacao = row["pedi_obs"].ToString();
                    this.ObservacaoPrivada = row["pedi_obs_privada"].ToString();
                    this.OrdemCompra = row["pedi_ordem_compra"].ToString();
                    this.NumeroRepresentada = row["pedi_numero_representada"].ToString();
                }
            }

   


            }
        }



    }
