/*
 * Writes rows to the timeline table that record customer events: feedback on agenda items,
 * budget-to-order conversions, issued orders and budgets, and visit check-in and check-out. The
 * public properties are shared state. The event methods fill the subject, message, customer and
 * collaborator fields, then call an insert method that reads those fields as SQL parameters, so
 * the fields must be set before any insert runs. An insert either opens its own Data instance in a
 * using block or takes one from the caller, who then owns its lifetime. Each insert returns the
 * bool produced by ExecuteQuery.
 */
using System;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;

namespace IxlaVo.Classes
{
    public class CRM
    {
        /// <summary>
        /// Customer id written to time_clie_id. PedidoCRM and OrcamentoCRM overwrite it only when
        /// given a nonzero id, so passing zero keeps the earlier value; the other event methods
        /// always overwrite it.
        /// </summary>
        public int cli_id { get; set; }
        /// <summary>
        /// Source of the name in the generated messages. PedidoCRM and OrcamentoCRM refresh it
        /// through CarregarVendendor, while the visit methods read whatever Nome it already holds.
        /// </summary>
        public Cliente clie { get; set; } = new Cliente();
        /// <summary>
        /// Collaborator id written to ys_cola_id by every insert except InserirCRMFeedback, which
        /// reads UserSession.UserID directly.
        /// </summary>
        public int cola_id { get; set; }
        /// <summary>
        /// Agenda entry id. It links feedback and appointment rows to the agenda and is the key
        /// UpdateCRMCompromisso matches on.
        /// </summary>
        public int time_agen_id { get; set; }
        public string time_assunto { get; set; }
        public string time_mensagem { get; set; }
        public int OrcamentoNum { get; set; }
        /// <summary>
        /// Order id stored in time_pedi_id; only InserirPedidoOrcamentoCRM writes it.
        /// </summary>
        public int time_pedi_id { get; set; }

        /// <summary>
        /// Records feedback for an agenda item with the fixed subject Feedback and the origin
        /// Agenda. It takes the collaborator from the current session rather than from cola_id, so
        /// only cli_id, time_mensagem and time_agen_id need to be set beforehand.
        /// </summary>
        public async Task<bool> InserirCRMFeedback()
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"INSERT INTO timeline (time_agen_id, time_clie_id, time_assunto, time_origem, time_mensagem, ys_cola_id) values 
                                                   (@time_agen_id, @clie_id ,@time_assunto, @time_origem, @time_mensagem, @ys_cola_id)";

                dados.AddParameter("@clie_id", cli_id);
                dados.AddParameter("@time_assunto", "Feedback");
                dados.AddParameter("@time_origem", "Agenda");
                dados.AddParameter("@time_mensagem", time_mensagem);
                dados.AddParameter("@ys_cola_id", UserSession.UserID);
                dados.AddParameter("@time_agen_id", time_agen_id);

                return await dados.ExecuteQuery();
            }
        }

        /// <summary>
        /// Builds the conversion message from the number passed in, so 57 yields a message naming
        /// Orçamento N°57, and inserts it with the default Site origin. The parameter shadows the
        /// OrcamentoNum property, which is left unchanged.
        /// </summary>
        public async Task<bool> OrcamentoPedido(int clieId, int OrcamentoNum)
        {
            time_assunto = "Conversão para Pedido";
            time_mensagem = "O cliente teve o Orçamento  N°" + OrcamentoNum + " convertido para Pedido.";
            cli_id = clieId;
            cola_id = Convert.ToInt32(UserSession.UserID);

            return await InserirCRM();
        }

        /// <summary>
        /// Logs an issued order for the given seller and customer; a zero for either id keeps the
        /// current field value. Because it is async void, callers get no Task and cannot await the
        /// insert or see its result.
        /// </summary>
        public async void PedidoCRM(int colaid, int clieId, int pedi_id = 0)
        {
            if (colaid != 0)
            {
                // Loads the seller into clie before the message is built, since the message text
                // reads clie.Nome.
                clie.CarregarVendendor(colaid);
                cola_id = colaid;
            }

            if (clieId != 0)
            {
                cli_id = clieId;
            }

            // Always assigned, so leaving out pedi_id stores 0 even if an earlier call had set
            // another order.
            time_pedi_id = pedi_id;
            time_assunto = "Pedido Emitido";
            time_mensagem = "Um Pedido foi emitido para esse cliente pelo usuário / vendedor " + clie.Nome;
            await InserirPedidoOrcamentoCRM();
        }

        /// <summary>
        /// Follows the same steps as PedidoCRM but with the budget subject and message. The row
        /// still goes through InserirPedidoOrcamentoCRM with origin Site.
        /// </summary>
        public async void OrcamentoCRM(int colaid, int clieId, int pedi_id = 0)
        {
            if (colaid != 0)
            {
                clie.CarregarVendendor(colaid);
                cola_id = colaid;
            }

            if (clieId != 0)
            {
                cli_id = clieId;
            }

            time_pedi_id = pedi_id;
            time_assunto = "Orçamento Emitido";
            time_mensagem = "Um Orçamento foi emitido para esse cliente pelo usuário / vendedor " + clie.Nome;
            await InserirPedidoOrcamentoCRM();
        }

        public async void VisitaCheckin(int clieId)
        {
            cli_id = clieId;
            // Falls back to collaborator 0 when no user is in session.
            cola_id = UserSession.UserID == null ? 0 : Convert.ToInt32(UserSession.UserID);
            time_assunto = "Começo da Visita ";
            // Uses clie.Nome as already loaded, because this method does not load the customer.
            // Time and date come from the device clock, so 14:05 on the 3rd of March gives às
            // 14:05 do dia 03/03.
            time_mensagem = "Check-in no cliente " + clie.Nome + " às "
                + DateTime.Now.ToString("HH:mm")
                + " do dia " + DateTime.Now.ToString("dd/MM");

            // Inserts with origin Cliente instead of the default Site.
            await InserirCRM("Cliente");
        }

        public async void VisitaCheckout(int clieId, string MotivoNaoVenda = null)
        {
            cli_id = clieId;
            cola_id = UserSession.UserID == null ? 0 : Convert.ToInt32(UserSession.UserID);
            // Wraps the reason in parentheses for the subject. A null reason gives a single space,
            // so the subject ends with two spaces; a reason such as preço alto gives Fim da Visita
            // (preço alto).
            MotivoNaoVenda = MotivoNaoVenda == null ? " " : "(" + MotivoNaoVenda + ")";
            time_assunto = "Fim da Visita " + MotivoNaoVenda;
            time_mensagem = "Check-out no cliente " + clie.Nome + " às "
                + DateTime.Now.ToString("HH:mm")
                + " do dia " + DateTime.Now.ToString("dd/MM");

            await InserirCRM("Cliente");
        }

        /// <summary>
        /// Lets callers share a Data instance. With none given, it opens one and disposes it after
        /// the insert; otherwise it uses the caller's instance and leaves disposal to the caller.
        /// </summary>
        public async Task<bool> InserirCRM(string origem = "Site", Data dados = null)
        {
            if (dados == null)
            {
                using (dados = new Data())
                {
                    return await InsereNoCRM(dados, origem);
                }
            }
            else
            {
                return await InsereNoCRM(dados, origem);
            }
        }

        /// <summary>
        /// Inserts without time_pedi_id, time_agen_id or explicit timestamps, so the values of
        /// those columns are left to the database.
        /// </summary>
        public async Task<bool> InsereNoCRM(Data dados, string origem)
        {
            dados.Sql = @"INSERT INTO timeline(time_clie_id, time_assunto, time_origem, time_mensagem,ys_cola_id  ) values (@clie_id , @time_assunto , @time_origem , @time_mensagem,@ys_cola_id ) ";
            dados.AddParameter("@clie_id", cli_id);
            dados.AddParameter("@time_assunto", time_assunto);
            dados.AddParameter("@time_origem", origem);
            dados.AddParameter("@time_mensagem", time_mensagem);
            dados.AddParameter("@ys_cola_id", cola_id);
            return await dados.ExecuteQuery();

        }

        /// <summary>
        /// Insert for orders and budgets. Unlike InsereNoCRM, it sets ys_datahora and time_data to
        /// the device's current time and stores the order id, always with origin Site.
        /// </summary>
        public async Task<bool> InserirPedidoOrcamentoCRM()
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"INSERT INTO timeline(time_clie_id, time_assunto, time_origem, time_mensagem,ys_cola_id,ys_datahora , time_data ,time_pedi_id ) values (@clie_id , @time_assunto , @time_origem , @time_mensagem,@ys_cola_id,@ys_datahora,@time_data , @time_pedi_id) ";
                dados.AddParameter("@clie_id", cli_id);
                dados.AddParameter("@time_assunto", time_assunto);
                dados.AddParameter("@time_origem", "Site");
                dados.AddParameter("@time_mensagem", time_mensagem);
                dados.AddParameter("@ys_cola_id", cola_id);
                dados.AddParameter("@time_pedi_id", time_pedi_id);
                dados.AddParameter("@ys_datahora", DateTime.Now);
                dados.AddParameter("@time_data", DateTime.Now);
                return await dados.ExecuteQuery();
            }
        }

        /// <summary>
        /// Inserts an appointment row on a caller-supplied Data instance, linked through
        /// time_agen_id with origin Agenda. Both time columns get the current time.
        /// </summary>
        public async Task<bool> InserirCRMCompromisso(Data dados)
        {
            dados.Sql = @"INSERT INTO timeline (time_agen_id, time_clie_id, time_assunto, time_origem, time_mensagem, ys_cola_id, ys_datahora, time_data) values 
                                                (@time_agen_id, @clie_id ,@time_assunto, @time_origem, @time_mensagem, @ys_cola_id, @ys_datahora, @time_data)";

            dados.AddParameter("@clie_id", cli_id);
            dados.AddParameter("@time_assunto", time_assunto);
            dados.AddParameter("@time_origem", "Agenda");
            dados.AddParameter("@time_mensagem", time_mensagem);
            dados.AddParameter("@ys_cola_id", cola_id);
            dados.AddParameter("@time_agen_id", time_agen_id);
            dados.AddParameter("@ys_datahora", DateTime.Now);
            dados.AddParameter("@time_data", DateTime.Now);

            return await dados.ExecuteQuery();
        }

        /// <summary>
        /// Rewrites customer, subject, message and event date on every timeline row whose
        /// time_agen_id matches, including feedback rows that InserirCRMFeedback wrote for that id.
        /// Origin, collaborator and ys_datahora keep their stored values.
        /// </summary>
        public async Task<bool> UpdateCRMCompromisso(DateTime TimeData, Data dados)
        {
            dados.Sql = @"UPDATE timeline SET
                            time_clie_id=@clie_id,
                            time_assunto=@time_assunto,
                            time_mensagem=@time_mensagem,
                            time_data=@time_data
                        WHERE time_agen_id=@time_agen_id";

            dados.AddParameter("@clie_id", cli_id);
            dados.AddParameter("@time_assunto", time_assunto);
            dados.AddParameter("@time_mensagem", time_mensagem);
            dados.AddParameter("@time_agen_id", time_agen_id);
            dados.AddParameter("@time_data", TimeData);

            return await dados.ExecuteQuery();
        }
    }
}
