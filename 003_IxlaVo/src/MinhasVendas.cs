/*
 * Report that puts the current session's user and customer IDs into its query SQL by replacing
 * placeholders.
 */
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;


namespace IxlaVo
{
    public class MinhasVendas : DraroVio.Relatorio.Relatorio
    {
        public MinhasVendas() : base(3)
        {
        }
        public override void AlteraSqlConsulta(Data dados)
        {
            // This is plain text replacement, so each occurrence of the placeholder is replaced.
            dados.Sql = dados.Sql.Replace("@ys_cola_id", UserSession.UserID.ToString());
            dados.Sql = dados.Sql.Replace("@clie_id", UserSession.CustomerID.ToString());
        }
    }
}
