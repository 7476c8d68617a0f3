/*
 * Keeps only the report rows whose data_aniversario_ano value converts to a date, and drops every
 * other row without notice. The constructor sets the title shown when no rows remain.
 */
using System;
using System.Collections.ObjectModel;
using DraroVio.Dados;

namespace IxlaVo.Modulo.ModuloRelatorio
{
    public class Aniversariante : DraroVio.Relatorio.Relatorio
    {
        public Aniversariante() : base(2)
        {
            MensagemNenhumRegistroTitulo = "Nenhum contato para mostrar neste relatório";
            MensagemNenhumRegistroSubTitulo = string.Empty;
        }

        public override ObservableCollection<YsDataRow> ManipularRegistros(ObservableCollection<YsDataRow> DataSource)
        {
            ObservableCollection<YsDataRow> Lista = new ObservableCollection<YsDataRow>();

            foreach (var dr in DataSource)
            {
                try
                {
                    // The formatted text is discarded. The conversion only acts as a test: a throw
                    // skips the row through the empty catch.
                    Convert.ToDateTime(dr["data_aniversario_ano"]).ToString("dd/MM/yyyy HH:mm:ss");

                    Lista.Add(dr);
                }
                catch { }
            }
            return Lista;
        }
    }
}
