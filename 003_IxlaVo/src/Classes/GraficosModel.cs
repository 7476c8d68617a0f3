/*
 * Builds the data behind five sales charts for a chosen period. The constructor turns a filter
 * label into a date range and then starts five queries. Each query sums sales of non-deleted,
 * non-budget orders in that range, grouped by billing month, seller, supplier account, city or
 * state. Each adds one ChartDataModel per result row to its own ObservableCollection and adds the
 * row's value to the matching total. The queries are async void and not awaited, so the
 * collections and totals keep filling after the constructor returns, and bindings see each row as
 * it arrives.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using Syncfusion.SfChart.XForms;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Classes
{
    public class GraficosModel
    {
        private string filtroSelecionado;
        /// <summary>
        /// Bounds of the period. Only their date parts matter, because each query rebuilds them as
        /// 00:00:00 and 23:59:59.
        /// </summary>
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        private int teste2;
        /// <summary>
        /// Running sums of the chart values: total1 for month, total2 for seller, total3 for
        /// supplier, total4 for city and total5 for state. Each pairs with the PieSeriesData of the
        /// same digit.
        /// </summary>
        public decimal total1 { get; set; }
        public decimal total2 { get; set; }
        public decimal total3 { get; set; }
        public decimal total4 { get; set; }
        public decimal total5 { get; set; }

        /// <summary>
        /// Chart series filled by the queries. They pair by digit with the totals, so keep that
        /// pairing when adding a chart.
        /// </summary>
        public ObservableCollection<ChartDataModel> PieSeriesData1 { get; set; } = new ObservableCollection<ChartDataModel>();
        public ObservableCollection<ChartDataModel> PieSeriesData2 { get; set; } = new ObservableCollection<ChartDataModel>();
        public ObservableCollection<ChartDataModel> PieSeriesData3 { get; set; } = new ObservableCollection<ChartDataModel>();
        public ObservableCollection<ChartDataModel> PieSeriesData4 { get; set; } = new ObservableCollection<ChartDataModel>();
        public ObservableCollection<ChartDataModel> PieSeriesData5 { get; set; } = new ObservableCollection<ChartDataModel>();

        /// <summary>
        /// A label not listed in the switch falls to the default branch, which gives the same range
        /// as Mês atual.
        /// </summary>
        public GraficosModel(string filtro, int teste2)
        {
            filtroSelecionado = filtro;
            switch (filtroSelecionado)
            {
                // Covers the whole current day, 00:00:00 to 23:59:59 today.
                case "Hoje":
                    DataInicial = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    DataFinal = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                    break;
                // Both ends are yesterday at midnight. The queries widen the end to 23:59:59, so
                // the whole of yesterday is covered.
                case "Ontem":
                    DataInicial = DateTime.Now.Date.AddDays(-1);
                    DataFinal = DateTime.Now.Date.AddDays(-1);
                    break;
                // Run on the 15th, this covers the 8th through the 15th, with today included in
                // full.
                case "Últimos 7 dias":
                    DataInicial = DateTime.Now.Date.AddDays(-7);
                    DataFinal = DateTime.Now.Date;
                    break;
                case "Mês atual":
                    // Runs from the first to the last day of this month. DaysInMonth handles
                    // months of 28 to 31 days, for example 1 to 29 February in a leap year.
                    DateTime date1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime date2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                    DataInicial = date1;
                    DataFinal = date2;
                    break;
                case "Mês passado":
                    // Subtracting a month from now keeps the year right across January: run in
                    // January, the range is all of the previous year's December.
                    DateTime mesPassado = DateTime.Now.AddMonths(-1);
                    DateTime date3 = new DateTime(mesPassado.Year, mesPassado.Month, 1);
                    DateTime date4 = new DateTime(mesPassado.Year, mesPassado.Month, DateTime.DaysInMonth(mesPassado.Year, mesPassado.Month));

                    DataInicial = date3;
                    DataFinal = date4;
                    break;
                case "Últimos 30 dias":
                    DataInicial = DateTime.Now.Date.AddDays(-30);
                    DataFinal = DateTime.Now.Date;
                    break;
                case "Últimos 3 meses":
                    // Starts two months back on the same day number, so run on day 15 it starts on
                    // day 15 two months earlier.
                    DataInicial = DateTime.Now.Date.AddMonths(-2);
                    DataFinal = DateTime.Now.Date;
                    break;
                case "Últimos 6 meses":
                    // Starts five months back on the same day number.
                    DataInicial = DateTime.Now.Date.AddMonths(-5);
                    DataFinal = DateTime.Now.Date;
                    break;
                case "Últimos 12 meses":
                    // Starts one year back on the same day. AddYears moves 29 February to 28
                    // February.
                    DataInicial = DateTime.Now.Date.AddYears(-1);
                    DataFinal = DateTime.Now.Date;
                    break;
                default:
                    DateTime date5 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime date6 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                    DataInicial = date5;
                    DataFinal = date6;
                    break;
            }
            // Each call runs until its first await and then returns, so the next query starts
            // before the previous one has finished; the rest of each query completes later on its
            // own.
            VendasXVendedorAsync();
            VendasXIndustriaAsync();
            VendasXCidade();
            VendasXEstado();
            VendasXPeriodoAsync();
        }

        /// <summary>
        /// Seller series. It sums price times quantity of each non-deleted item in orders that are
        /// not budgets and whose type is null or Pedido, grouped by seller name with the largest
        /// first. The LEFT JOIN keeps orders whose collaborator row is missing, grouped under a
        /// null name.
        /// </summary>
        public async void VendasXVendedorAsync()
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT ROUND(SUM(pt.peit_preco * pt.peit_qtde),2) AS valor_total, col.cola_nome AS vendedor_nome
                    FROM pedido_item AS pt
                    INNER JOIN pedido AS p ON(p.pedi_id = pt.peit_pedi_id)
                    LEFT JOIN colaborador AS col ON(col.cola_id = p.ys_cola_id)
                    WHERE p.excluido = 0 AND pt.excluido = 0 AND p.pedi_orcamento = FALSE AND (p.pedi_tipo IS NULL OR p.pedi_tipo = 'Pedido')
                    AND pedi_data_cadastro BETWEEN @periodo_de_data AND @periodo_ate_data
                    GROUP BY vendedor_nome
                    ORDER BY valor_total DESC";

                // Widens the range to whole days so BETWEEN takes in the end date up to 23:59:59.
                // For example, DataFinal of the 15th at midnight becomes the 15th at 23:59:59.
                DateTime periodoDe = new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day, 0, 0, 0);
                DateTime periodoAte = new DateTime(DataFinal.Year, DataFinal.Month, DataFinal.Day, 23, 59, 59);
                Dados.AddParameter("@periodo_de_data", periodoDe);
                Dados.AddParameter("@periodo_ate_data", periodoAte);

                // Each row is appended and its value added to total2. Nothing clears the
                // collection or the total, so a second call appends the same rows again and adds
                // to the same total.
                foreach (var item in (await Dados.GetDataTable()).AsEnumerable())
                {
                    // The SQL already rounds to two places. Here the value is parsed from its
                    // string form and rounded to three decimal places.
                    var data = new ChartDataModel()
                    {
                        Name = item["vendedor_nome"].ToString(),
                        Value = decimal.Round(Convert.ToDecimal(item["valor_total"].ToString()), 3)
                    };

                    total2 += data.Value;
                    PieSeriesData2.Add(data);
                }
            }
        }

        /// <summary>
        /// Period series. It sums billing values from pedido_faturamento rather than item prices,
        /// so only orders with at least one billing row count, with one point per month in
        /// ascending order.
        /// </summary>
        public async void VendasXPeriodoAsync()
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT ROUND(SUM(pf.pefa_valor),2) AS pefa_valor, strftime('%m-%Y', pedi_data_cadastro) as periodo
                    FROM pedido AS p
                    INNER JOIN pedido_faturamento AS pf ON(pf.pefa_pedi_id = p.pedi_id)
                    WHERE p.excluido = 0 AND p.pedi_orcamento = FALSE AND (p.pedi_tipo IS NULL OR p.pedi_tipo = 'Pedido')
                    AND pedi_data_cadastro BETWEEN @periodo_de_data AND @periodo_ate_data
                    GROUP BY strftime('%m/%Y', pedi_data_cadastro) ORDER BY strftime('%Y/%m', pedi_data_cadastro) ASC";

                DateTime periodoDe = new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day, 0, 0, 0);
                DateTime periodoAte = new DateTime(DataFinal.Year, DataFinal.Month, DataFinal.Day, 23, 59, 59);
                Dados.AddParameter("@periodo_de_data", periodoDe);
                Dados.AddParameter("@periodo_ate_data", periodoAte);

                foreach (var item in (await Dados.GetDataTable()).AsEnumerable())
                {
                    // Keeps characters 0 to 2 of the mm-yyyy label (month and dash) plus the
                    // characters from index 5 on (the last two digits of the year). Month 03 of a
                    // year ending in 24 thus becomes 03-24.
                    var data = new ChartDataModel()
                    {
                        Name = item["periodo"].ToString().Substring(0, 3) + item["periodo"].ToString().Substring(5),
                        Value = decimal.Round(Convert.ToDecimal(item["pefa_valor"].ToString()), 3)
                    };

                    // Adds the month's billed value to the running total for this series.
                    total1 += data.Value;
                    PieSeriesData1.Add(data);
                }
            }
        }

        /// <summary>
        /// Supplier series. Each item's product leads to its account through prod_cont_id, and
        /// sales are grouped by that account's trade name. The INNER JOIN drops items whose product
        /// row is missing, while a missing account groups under a null name.
        /// </summary>
        public async void VendasXIndustriaAsync()
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT f.cont_nome_fantasia AS forn_nome_fantasia, ROUND(SUM(pt.peit_preco * pt.peit_qtde),2) AS valor_total
                    FROM pedido_item AS pt
                    INNER JOIN pedido AS p ON(p.pedi_id = pt.peit_pedi_id)
                    INNER JOIN produto AS pd ON(pd.prod_id = pt.peit_prod_id)
                    LEFT JOIN conta AS f ON(f.cont_id = pd.prod_cont_id)
                    WHERE p.excluido = 0 AND pt.excluido = 0 AND p.pedi_orcamento = FALSE AND (p.pedi_tipo IS NULL OR p.pedi_tipo = 'Pedido')
                    AND pedi_data_cadastro BETWEEN @periodo_de_data AND @periodo_ate_data
                    GROUP BY forn_nome_fantasia
                    ORDER BY valor_total DESC";

                DateTime periodoDe = new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day, 0, 0, 0);
                DateTime periodoAte = new DateTime(DataFinal.Year, DataFinal.Month, DataFinal.Day, 23, 59, 59);
                Dados.AddParameter("@periodo_de_data", periodoDe);
                Dados.AddParameter("@periodo_ate_data", periodoAte);

                foreach (var item in (await Dados.GetDataTable()).AsEnumerable())
                {
                    var data = new ChartDataModel()
                    {
                        Name = item["forn_nome_fantasia"].ToString(),
                        Value = decimal.Round(Convert.ToDecimal(item["valor_total"].ToString()), 3)
                    };
                    total3 += data.Value;
                    PieSeriesData3.Add(data);
                }
            }
        }

        /// <summary>
        /// State series. It groups item sales by the state of the order's account and labels a null
        /// state, or a missing account, as Não Definido.
        /// </summary>
        public async void VendasXEstado()
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT ROUND(SUM(pt.peit_preco * pt.peit_qtde),2) AS valor_total, 
                    (CASE WHEN c.cont_uf IS NULL THEN 'Não Definido' ELSE c.cont_uf END) AS cont_uf
                    FROM pedido_item AS pt
                    INNER JOIN pedido AS p ON(p.pedi_id = pt.peit_pedi_id)
                    LEFT JOIN conta AS c ON(c.cont_id = p.pedi_cont_id)
                    WHERE p.excluido = 0 AND pt.excluido = 0 AND p.pedi_orcamento = FALSE AND (p.pedi_tipo IS NULL OR p.pedi_tipo = 'Pedido')
                    AND pedi_data_cadastro BETWEEN @periodo_de_data AND @periodo_ate_data
                    GROUP BY cont_uf
                    ORDER BY valor_total DESC";

                DateTime periodoDe = new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day, 0, 0, 0);
                DateTime periodoAte = new DateTime(DataFinal.Year, DataFinal.Month, DataFinal.Day, 23, 59, 59);
                Dados.AddParameter("@periodo_de_data", periodoDe);
                Dados.AddParameter("@periodo_ate_data", periodoAte);

                foreach (var item in (await Dados.GetDataTable()).AsEnumerable())
                {
                    var data = new ChartDataModel()
                    {
                        Name = item["cont_uf"].ToString(),
                        Value = decimal.Round(Convert.ToDecimal(item["valor_total"].ToString()), 3)
                    };
                    total5 += data.Value;
                    PieSeriesData5.Add(data);
                }
            }
        }

        /// <summary>
        /// City series. It works like VendasXEstado but groups by city, using Não Definida for a
        /// null city.
        /// </summary>
        public async void VendasXCidade()
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT ROUND(SUM(pt.peit_preco * pt.peit_qtde),2) AS valor_total,
                    (CASE WHEN c.cont_cidade IS NULL THEN 'Não Definida' ELSE c.cont_cidade END) AS cont_cidade
                    FROM pedido_item AS pt
                    INNER JOIN pedido AS p ON(p.pedi_id = pt.peit_pedi_id)
                    LEFT JOIN conta AS c ON(c.cont_id = p.pedi_cont_id)
                    WHERE p.excluido = 0 AND pt.excluido = 0 AND p.pedi_orcamento = FALSE AND (p.pedi_tipo IS NULL OR p.pedi_tipo = 'Pedido')
                    AND pedi_data_cadastro BETWEEN @periodo_de_data AND @periodo_ate_data
                    GROUP BY cont_cidade
                    ORDER BY valor_total DESC";

                DateTime periodoDe = new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day, 0, 0, 0);
                DateTime periodoAte = new DateTime(DataFinal.Year, DataFinal.Month, DataFinal.Day, 23, 59, 59);
                Dados.AddParameter("@periodo_de_data", periodoDe);
                Dados.AddParameter("@periodo_ate_data", periodoAte);

                foreach (var item in (await Dados.GetDataTable()).AsEnumerable())
                {
                    var data = new ChartDataModel()
                    {
                        Name = item["cont_cidade"].ToString(),
                        Value = decimal.Round(Convert.ToDecimal(item["valor_total"].ToString()), 3)
                    };
                    total4 += data.Value;
                    PieSeriesData4.Add(data);
                }
            }
        }

        /// <summary>
        /// Value holder used for chart points. The queries in this class fill only Name and Value;
        /// the other constructors cover other point shapes.
        /// </summary>
        public class ChartDataModel
        {
            public string Name { get; set; }
            public string Label { get; set; }
            public DateTime Date { get; set; }
            public decimal Value { get; set; }
            public decimal Value1 { get; set; }
            public double Size { get; set; }
            public double High { get; set; }
            public double Low { get; set; }
            public bool IsSummary { get; set; }

            public ChartDataModel()
            {

            }

            public ChartDataModel(string name, decimal value)
            {
                Name = name;
                Value = value;
            }

            public ChartDataModel(string name, decimal value, double size)
            {
                Name = name;
                Value = value;
                Size = size;
            }

            /// <summary>
            /// The first argument goes to Value1 and the second to Value, the reverse of the
            /// parameter names. The next constructor takes them in name order.
            /// </summary>
            public ChartDataModel(decimal value, decimal value1, double size)
            {
                Value1 = value;
                Value = value1;
                Size = size;
            }

            public ChartDataModel(decimal value1, decimal value, double size, string label)
            {
                Value1 = value1;
                Value = value;
                Size = size;
                Label = label;
            }

            /// <summary>
            /// Price-style point: open is stored in Value and close in Size, with High and Low as
            /// given.
            /// </summary>
            public ChartDataModel(string name, double high, double low, decimal open, double close)
            {
                Name = name;
                High = high;
                Low = low;
                Value = open;
                Size = close;
            }

            /// <summary>
            /// Same layout as the previous constructor, keyed by a date instead of a name.
            /// </summary>
            public ChartDataModel(DateTime date, double high, double low, decimal open, double close)
            {
                Date = date;
                High = high;
                Low = low;
                Value = open;
                Size = close;
            }

            public ChartDataModel(decimal value, double size)
            {
                this.Value = value;
                this.Size = size;
            }

            public ChartDataModel(DateTime dateTime, decimal value)
            {
                Date = dateTime;
                Value = value;
            }

            /// <summary>
            /// Marks a point as a summary through IsSummary, alongside its name and value.
            /// </summary>
            public ChartDataModel(string name, decimal value, bool isSummary)
            {
                Name = name;
                Value = value;
                IsSummary = isSummary;
            }
        }
    }
}
