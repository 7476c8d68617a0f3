/*
 * Backs an agenda appointment form. It captures title, description, client, contact, type, status,
 * start and end, plus an optional repetition rule, and saves through the inherited form pipeline.
 * The constructor and OnAppearing find the special fields by numeric id, set defaults or lock
 * fields, and rewrite the client and contact lookup queries. On insert, ValidacoesEspeciais and
 * ManipularSqlSalvar fill the shared start, end and color fields. SalvarDados then reads them to
 * clone the saved row once per repetition, link all ids together, write a CRM entry and schedule
 * local notifications. On edit, ManipularSqlAtualizar and AtualizarDados push text changes to the
 * whole series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using IxlaVo.YSPages;

namespace IxlaVo.Modulo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AgendaForm : SVFormPage
	{
		private const int PAGECODE = 14;

		/// <summary>
		/// Tracks the saved state: set true at the end of both ManipularSql overrides and reset
		/// each time the page appears.
		/// </summary>
		int idCompromisso = 0;
		bool isSaved = false;
		public bool IsCompromisso { get; set; } = false;
		/// <summary>
		/// Start and end copied from the date fields by ValidacoesEspeciais and the ManipularSql
		/// overrides; SalvarDados uses them as the base for every repeated copy, so they must be
		/// filled before it runs.
		/// </summary>
		DateTime dataInicio;
		DateTime dataFim;
		/// <summary>
		/// Set only by ManipularSqlAtualizar; SalvarDados and AtualizarDados read it to choose
		/// between inserting and updating the CRM entry.
		/// </summary>
		bool isEditar = false;
		/// <summary>
		/// Hex color picked from the appointment type label in ManipularSqlSalvar or
		/// ManipularSqlAtualizar and reused by AtualizarDados; it stays null on a fresh page if the
		/// label matches none of the listed types.
		/// </summary>
		public string cor { get; set; }
		int idEdit = 0;
		public int IdTipo { get; set; }
		/// <summary>
		/// Root row of a repetition series, resolved in AtualizarDados: the row's agen_agen_id when
		/// it is a copy, otherwise the row's own id.
		/// </summary>
		public int IdPai { get; set; } = 0;
		int clienteID = 0;
		/// <summary>
		/// Keeps the insert defaults in OnAppearing from being applied again when the page
		/// reappears.
		/// </summary>
		bool FirstOpen = true;
		/// <summary>
		/// Collects the id of the saved row followed by the id of each generated copy, in creation
		/// order.
		/// </summary>
		List<int> IdsRepeticao = new List<int>();
		public DraroVio.UI.Form.CampoComboBox CampoRepete { get; set; }
		public DraroVio.UI.Form.CampoTextoSimples CampoTitulo { get; set; }
		public DraroVio.UI.Form.CampoCheckBox CampoRepeteMesmoDia { get; set; }
		public DraroVio.UI.Form.CampoEscolha CampoContato { get; set; }
		public DraroVio.UI.Form.CampoEscolha CampoCliente { get; set; }
		public DraroVio.UI.Form.CampoComboBox CampoStatus { get; set; }
		public DraroVio.UI.Form.CampoTextoMultilinha CampoDescricao { get; set; }
		public DraroVio.UI.Form.CampoComboBox CampoTipoCompromisso { get; set; }
		public DraroVio.UI.Form.CampoDataHora CampoDataNormalInicio { get; set; }
		public DraroVio.UI.Form.CampoDataHora CampoDataNormalTermino { get; set; }
		public DraroVio.UI.Form.CampoNumero CampoQtdeRepete { get; set; }

		/// <summary>
		/// cont_id, when non-zero, preselects that client and limits the contact lookup to that
		/// client's contacts. Fields are fetched by numeric id and cast to their concrete control
		/// type. CampoQtdeRepete, CampoRepete, CampoRepeteMesmoDia and the two date fields are used
		/// without a null check further down.
		/// </summary>
		public AgendaForm(int cont_id = 0) : base(PAGECODE)
		{
			InitializeComponent();
			AutoSyncMode = DraroVio.UI.AutoSyncMode.PULLANDPUSH;
			ShowSavedMsg = false;
			
			/* Instancia dos campos especiais da tela */
			CampoTitulo 			= (DraroVio.UI.Form.CampoTextoSimples)BuscaCampoPorId(70036);
			CampoDescricao			= (DraroVio.UI.Form.CampoTextoMultilinha)BuscaCampoPorId(70032);
			CampoCliente 			= (DraroVio.UI.Form.CampoEscolha)BuscaCampoPorId(70033);
			CampoContato			= (DraroVio.UI.Form.CampoEscolha)BuscaCampoPorId(70034);
			CampoRepeteMesmoDia		= (DraroVio.UI.Form.CampoCheckBox)BuscaCampoPorId(70056);
				
			if(cont_id!=0 && CampoCliente != null)
			{
				CampoCliente.Valor = cont_id;
				if(CampoContato != null)
				{
				CampoContato.MudarConsultaGrid = @"SELECT cola_id,cola_nome,cola_email2,cont_nome_fantasia 
                                                   FROM colaborador 
                                                   INNER JOIN conta ON (cont_id=cola_cont_id)
                                                   WHERE cola_tipo='CONTATO'
                                                   AND colaborador.excluido=0  AND cola_cont_id=" + cont_id;
				}
			}
			
			CampoTipoCompromisso	= (DraroVio.UI.Form.CampoComboBox)BuscaCampoPorId(70035);
			CampoStatus 			= (DraroVio.UI.Form.CampoComboBox)BuscaCampoPorId(70041);
			CampoQtdeRepete			= (DraroVio.UI.Form.CampoNumero)BuscaCampoPorId(70037);
			// Caps the repetition count at two digits, so at most 99 occurrences.
			CampoQtdeRepete.MaxLength = (2);
			CampoRepete				= (DraroVio.UI.Form.CampoComboBox)BuscaCampoPorId(70040);
			if(CampoRepete!=null)
				CampoRepete.cmb.comboBox.SuggestionBoxPlacement = Syncfusion.XForms.ComboBox.SuggestionBoxPlacement.Bottom;
			if(CampoStatus!=null)
				CampoStatus.cmb.comboBox.SuggestionBoxPlacement = Syncfusion.XForms.ComboBox.SuggestionBoxPlacement.Bottom;
			CampoDataNormalTermino	= (DraroVio.UI.Form.CampoDataHora)BuscaCampoPorId(70039);
			CampoDataNormalInicio 	= (DraroVio.UI.Form.CampoDataHora)BuscaCampoPorId(70038);
			
			CampoDataNormalInicio.IsVisible = true;
			CampoDataNormalTermino.IsVisible = true;
			// Shows or hides dependent fields with a 250 ms fade whenever the repetition rule
			// changes. "Nunca" hides the count; "Nunca" and "Diariamente" also hide the
			// same-weekday checkbox, which only matters for the stepped rules. Fading in sets
			// Opacity to 0 before making the control visible, so it does not flash at full
			// opacity.
			CampoRepete.OnComboChanged+= async delegate(object sender,string e)
			{
				if(CampoRepete.Valor != null)
				{
				    if(CampoRepete.Valor.ToString()=="Nunca")
				    {
				        await CampoQtdeRepete.FadeTo(0,250);
				        CampoQtdeRepete.IsVisible = false;
				    }else
				    {
				        CampoQtdeRepete.Opacity = 0;
				        CampoQtdeRepete.IsVisible = true;
				        await CampoQtdeRepete.FadeTo(1,250);
				    }
					if(CampoRepete.Valor.ToString()=="Nunca" || CampoRepete.Valor.ToString()=="Diariamente")
				    {
				        await CampoRepeteMesmoDia.FadeTo(0,250);
				        CampoRepeteMesmoDia.IsVisible = false;
				    }else
				    {
				        CampoRepeteMesmoDia.Opacity = 0;
				        CampoRepeteMesmoDia.IsVisible = true;
				        await CampoRepeteMesmoDia.FadeTo(1,250);
				    }
				    
				}else
				{
					// A null rule hides only the count; the same-weekday checkbox keeps whatever
					// visibility it had.
					await CampoQtdeRepete.FadeTo(0,250);
					CampoQtdeRepete.IsVisible = false;
				}
			};
			
			// Runs off the UI thread. A seller sees only their own customers; if no query is
			// returned, the customer field becomes read-only on the UI thread.
			Task.Run(async () =>
			{
				if (await Classes.Vendedor.SouVendedor())
				{
				    string sql = await Classes.Vendedor.ObterSqlClientesDoVendedor(
                                    @"cont_tipo,
                                    cont_id,
                                    substr((CASE WHEN clie_ident_clie_nome = 0 THEN cont_nome_fantasia ELSE cont_razao_social END),1,1) as cont_nome_primeira_letra,
                                    (CASE WHEN clie_ident_clie_nome = 0 THEN cont_nome_fantasia ELSE cont_razao_social END) AS cont_nome_mostrar,
                                    ('Razão Social: ' || cont_razao_social) as cont_nome,
                                    ('Nome Fantasia: ' || cont_nome_fantasia) as cont_nome_fantasia,
                                    ('CNPJ/CPF: ' || (CASE WHEN cont_cnpj_cpf is NULL THEN 'Sem CNPJ/CPF' ELSE cont_cnpj_cpf END)) as cont_cnpj_cpf,
                                    replace(replace(replace(cont_cnpj_cpf,'.',''),'/',''),'-','') as cont_cnpj_cpf_sem_mascara,
                                    (CASE WHEN cida_nome is NULL THEN '' ELSE 'Cidade-UF: ' || cida_nome || '-' || esta_sigla END) as cont_cidade,
                                    ('Status: ' || cont_status)  as cont_status2, esta_sigla as esta_sigla1, cont_status as cont_status1, cont_status", "cont_nome_mostrar ASC");
					if (string.IsNullOrEmpty(sql))
					{
						Device.BeginInvokeOnMainThread(() => CampoCliente.IsReadOnly = true);
					}
					else
					{
						// Fills the query's placeholders with the logged-in user id and customer
						// id by plain text substitution.
						sql = sql.Replace("@cola_id", DraroVio.AccessControl.UserSession.UserID.ToString()).Replace("@clie_id", DraroVio.AccessControl.UserSession.CustomerID.ToString());
					}

					CampoCliente.MudarConsultaGrid = sql;
				}
				else
				{
					// Turns the field's own single-row lookup into a list query by text
					// replacement: it strips the outer SELECT wrapper and the cont_id filter,
					// substitutes the customer id, and narrows "IN (0,1)" to "=0". This only works
					// if sqlConsulta contains those exact substrings.
					string sql = CampoCliente.sqlConsulta.Replace("SELECT * FROM (", "").Replace(") WHERE cont_id=@cont_id", "").Replace("@clie_id", DraroVio.AccessControl.UserSession.CustomerID.ToString()).Replace("IN (0,1)", "=0");
					CampoCliente.MudarConsultaGrid = sql; 
				}
			});
		}


		/// <summary>
		/// Accepts only a same-day appointment whose end time is after its start. For example,
		/// 10:00 to 09:30 on the same day fails the first check, and so does 10:00 to 10:00. Any
		/// pair on different days fails the second check. Multi-day series are built through the
		/// repetition rule instead.
		/// </summary>
		protected override async Task<bool> ValidacoesEspeciais()
		{
			dataInicio=(DateTime)CampoDataNormalInicio.Valor;
			dataFim=(DateTime)CampoDataNormalTermino.Valor;
			if (dataInicio.Date == dataFim.Date && dataInicio.TimeOfDay >= dataFim.TimeOfDay)
			{
				Acr.UserDialogs.UserDialogs.Instance.Toast("A hora final deve ser maior que a hora inicial.", TimeSpan.FromSeconds(3));
				return false;
			}

			if (dataInicio.Date != dataFim.Date)
			{
				Acr.UserDialogs.UserDialogs.Instance.Toast("Só é possivel criar compromissos com inicio e final para o mesmo dia, para estender o compromisso para outros dias utilize a opção de repetição.", TimeSpan.FromSeconds(8));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs on insert. It derives the color from the selected type label, extends the base
		/// INSERT with client, origin and destination user, color and repetition count, and binds
		/// the start and end taken from the date fields.
		/// </summary>
		protected override async Task ManipularSqlSalvar(DraroVio.Dados.SQLite.Data dados)
		{
		    IsCompromisso=true;
		    // The type label comes from the combo's selected item; a missing selection makes this
		    // cast or dereference throw.
		    string assunto=((DraroVio.UI.Form.CampoComboBoxItem)CampoTipoCompromisso.cmb.SelectedItem).Descricao.ToString();
			dataInicio=(DateTime)CampoDataNormalInicio.Valor;
			dataFim=(DateTime)CampoDataNormalTermino.Valor;
		    if(assunto=="Visita")
		    {
		       cor = "#5DCB1A";
		    }
		    else if (assunto == "E-mail")
		    {
		        cor = "#0D6A09";
		    }
		    else if(assunto == "Prospectar Cliente")
		    {
		        cor = "#D64100";
		    }
		    else if(assunto == "Conta a receber")
		    {
		        cor = "#11AEC3";
		    }
		    else if(assunto == "Telefonema")
		    {
		        cor = "#E80F41";
		    }
		    else if(assunto == "Conta a pagar")
		    {
		        cor = "#B50FE8";
		    }
		    else if(assunto == "Fax")
		    {
		        cor = "#800C33";
		    }
		    else if(assunto == "Viagem")
		    {
		        cor = "#656565";
		    }
		    else if(assunto == "Reunião")
		    {
		        cor = "#D58522";
		    }
		    else if(assunto == "Follow-up")
		    {
		        cor = "#D70BB4";
		    }
		    else if(assunto == "Aniversário")
		    {
		        cor = "#000A5F";
		    }
		   else if(assunto == "(Outro)")
		    {
		        cor = "#BFAD0A";
		    }
		    else if(assunto == "Lançamento financeiro")
		    {
		        cor = "#1F13C3";
		    }
		    else if(assunto == "Venda de mercadoria")
		    {
		        cor = "#ffbc00";
		    }
		    else if(assunto == "Oportunidade via Vitrine")
		    {
		        cor = "#000A9E";
		    }
		    
		    //Campos novos configurados irão para o SQL
		    dados.Sql = dados.Sql.Replace(",ys_cola_id",",ys_cola_id,agen_clie_id,agen_cola_id_org,agen_cola_id_dst,agen_cor,agen_repete_qtde")
		                         .Replace(",@ys_cola_id",",@ys_cola_id,@agen_clie_id,@agen_cola_id_org,@agen_cola_id_dst,@agen_cor,@agen_repete_qtde");
		    // The Replace calls above only take effect if the base statement contains
		    // ",ys_cola_id" and ",@ys_cola_id". They append columns and values in the same order,
		    // so each name bound below lines up with its column. Origin and destination are both
		    // the current user.
		    dados.AddParameter("@agen_cola_id_org",DraroVio.AccessControl.UserSession.UserID);
		    dados.AddParameter("@agen_cola_id_dst",DraroVio.AccessControl.UserSession.UserID);
		    dados.AddParameter("@agen_clie_id",DraroVio.AccessControl.UserSession.CustomerID);
		    dados.AddParameter("@agen_cor",cor);
		    dados.AddParameter("agen_repete_qtde",Convert.ToInt32(CampoQtdeRepete.Valor is DBNull ? 0 : CampoQtdeRepete.Valor));
		    dados.AddParameter("@agen_inicio",dataInicio);
			dados.AddParameter("@agen_termino",dataFim);
			isSaved=true;
		}

		/// <summary>
		/// Runs on update. It picks the color exactly as ManipularSqlSalvar does and prepends
		/// client, users and color assignments right after " SET". The trailing comma in the
		/// inserted text relies on the original statement already having at least one assignment
		/// after SET.
		/// </summary>
		protected override async Task ManipularSqlAtualizar(DraroVio.Dados.SQLite.Data dados)
		{
		    // Marks this save as an edit so AtualizarDados updates the CRM entry instead of
		    // inserting one.
		    isEditar = true;
		    string assunto=((DraroVio.UI.Form.CampoComboBoxItem)CampoTipoCompromisso.cmb.SelectedItem).Descricao.ToString();
			dataInicio=(DateTime)CampoDataNormalInicio.Valor;
			dataFim=(DateTime)CampoDataNormalTermino.Valor;
		    //Define a cor do compromisso na agenda
		    if(assunto=="Visita")
		    {
		       cor = "#5DCB1A";
		    }
		    else if (assunto == "E-mail")
		    {
		        cor = "#0D6A09";
		    }
		    else if(assunto == "Prospectar Cliente")
		    {
		        cor = "#D64100";
		    }
		    else if(assunto == "Conta a receber")
		    {
		        cor = "#11AEC3";
		    }
		    else if(assunto == "Telefonema")
		    {
		        cor = "#E80F41";
		    }
		    else if(assunto == "Conta a pagar")
		    {
		        cor = "#B50FE8";
		    }
		    else if(assunto == "Fax")
		    {
		        cor = "#800C33";
		    }
		    else if(assunto == "Viagem")
		    {
		        cor = "#656565";
		    }
		    else if(assunto == "Reunião")
		    {
		        cor = "#D58522";
		    }
		    else if(assunto == "Follow-up")
		    {
		        cor = "#D70BB4";
		    }
		    else if(assunto == "Aniversário")
		    {
		        cor = "#000A5F";
		    }
		   else if(assunto == "(Outro)")
		    {
		        cor = "#BFAD0A";
		    }
		    else if(assunto == "Lançamento financeiro")
		    {
		        cor = "#1F13C3";
		    }
		    else if(assunto == "Venda de mercadoria")
		    {
		        cor = "#ffbc00";
		    }
		    else if(assunto == "Oportunidade via Vitrine")
		    {
		        cor = "#000A9E";
		    }
		    
		    //Campos novos configurados irão para o SQL
		    dados.Sql = dados.Sql.Replace(" SET"," SET agen_clie_id=@agen_clie_id,agen_cola_id_org=@agen_cola_id_org,agen_cola_id_dst=@agen_cola_id_dst,agen_cor=@agen_cor,");
		    dados.AddParameter("@agen_cola_id_org",DraroVio.AccessControl.UserSession.UserID);
		    dados.AddParameter("@agen_cola_id_dst",DraroVio.AccessControl.UserSession.UserID);
		    dados.AddParameter("@agen_clie_id",DraroVio.AccessControl.UserSession.CustomerID);
		    dados.AddParameter("@agen_cor",cor);
		    dados.AddParameter("@agen_inicio",dataInicio);
			dados.AddParameter("@agen_termino",dataFim);
			isSaved=true;
		}

		/// <summary>
		/// Runs after the main insert with its new id. It creates the extra occurrences for the
		/// chosen rule, links every occurrence id, records a CRM entry when a client is set, and
		/// schedules the reminder for the original row. Errors in the repetition part are logged
		/// and rethrown.
		/// </summary>
		protected override async Task SalvarDados(DraroVio.Dados.SQLite.Data dados, int idRegistro)
		{
		    IdsRepeticao.Add(idRegistro);
		    try
		    {
		        DateTime NovaDataInicio,NovaDataTermino;
		        // The count includes the original row, so one is subtracted to get the number of
		        // copies. For example, 3 gives 2 copies, while 1 or an empty field (DBNull read as
		        // 0) gives none.
		        int QtdeDias = Convert.ToInt32(CampoQtdeRepete.Valor is DBNull ? 0 : CampoQtdeRepete.Valor);
		        if(QtdeDias!=0)
		        {
		            QtdeDias-=1;
		        }
		        // The rule is compared by its stored text. A value that matches none of the
		        // branches creates no copies.
		        if(BuscaCampo("agen_repete").Valor.ToString()=="Diariamente")
		        {
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				            // Each copy is offset i days from the original start and end, so with
				            // count 3 and a 09:00 start the copies fall on the next two days at
				            // 09:00.
				            NovaDataInicio = dataInicio.AddDays(i);
				            NovaDataTermino = dataFim.AddDays(i);
				// Clones the saved row with the new times and returns the id of the clone.
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataInicio,NovaDataTermino);
			            IdsRepeticao.Add(ome);
			            // Each copy gets its own reminder, keyed by its row id. The type's Valor
			            // is used as a zero-based index into the combo's data source to find the
			            // label.
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataInicio.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataInicio, ome);
				    }
		        }else if(BuscaCampo("agen_repete").Valor.ToString()=="Semanalmente")
		        {
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				            // Weekly copies step 7 days per iteration; the following branches use
				            // 14, 21 and 28 days the same way.
				            NovaDataInicio = dataInicio.AddDays(i*7);
				            NovaDataTermino = dataFim.AddDays(i*7);
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataInicio,NovaDataTermino);
			            IdsRepeticao.Add(ome);
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataInicio.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataInicio, ome);
				    }
		        }
		        else if(BuscaCampo("agen_repete").Valor.ToString()=="Bisemanalmente")
		        {
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				            NovaDataInicio = dataInicio.AddDays(i*14);
				            NovaDataTermino = dataFim.AddDays(i*14);
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataInicio,NovaDataTermino);
			            IdsRepeticao.Add(ome);
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataInicio.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataInicio, ome);
				    }
		        }
		        else if(BuscaCampo("agen_repete").Valor.ToString()=="Trisemanalmente")
		        {
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				            NovaDataInicio = dataInicio.AddDays(i*21);
				            NovaDataTermino = dataFim.AddDays(i*21);
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataInicio,NovaDataTermino);
			            IdsRepeticao.Add(ome);
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataInicio.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataInicio, ome);
				    }
		        }
		        else if(BuscaCampo("agen_repete").Valor.ToString()=="Quadrasemanalmente")
		        {
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				            NovaDataInicio = dataInicio.AddDays(i*28);
				            NovaDataTermino = dataFim.AddDays(i*28);
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataInicio,NovaDataTermino);
			            IdsRepeticao.Add(ome);
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataInicio.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataInicio, ome);
				    }
		        }
		        else if(BuscaCampo("agen_repete").Valor.ToString()=="Quinzenalmente")
		        {
		            // In this branch and the yearly one, the running dates start at the original
		            // and advance from the previous occurrence when the same-weekday box is
		            // ticked.
		            NovaDataInicio=dataInicio;
		            NovaDataTermino=dataFim;
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				        if(Convert.ToBoolean(CampoRepeteMesmoDia.Valor))
				        {
				            // With the box ticked, each step adds 15 days from the previous
				            // occurrence and then moves forward to the original weekday. For
				            // example, from a Monday, +15 lands on a Tuesday, and GetNextWeekday
				            // pushes it 6 more days to the following Monday, 21 days later.
				            NovaDataInicio=NovaDataInicio.AddDays(15);
				            NovaDataTermino=NovaDataTermino.AddDays(15);
			                NovaDataInicio=GetNextWeekday(NovaDataInicio, dataInicio.DayOfWeek);
			                NovaDataTermino=GetNextWeekday(NovaDataTermino, dataFim.DayOfWeek);
				        }else
				        {
				            // Without the box, each copy is exactly i*15 days from the original,
				            // independent of earlier copies.
				            NovaDataInicio = dataInicio.AddDays(i*15);
				            NovaDataTermino = dataFim.AddDays(i*15);
				        }
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataInicio,NovaDataTermino);
			            IdsRepeticao.Add(ome);
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataInicio.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataInicio, ome);	
				    }
		        }
		        else if(BuscaCampo("agen_repete").Valor.ToString()=="Mensalmente")
		        {
		            // In this branch NovaDataTermino holds the start and NovaDataInicio holds the
		            // end; the call to DuplicarAgenda passes them in that order, so the copy still
		            // gets start then end.
		            NovaDataTermino=dataInicio;
		            NovaDataInicio=dataFim;
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				        if(Convert.ToBoolean(CampoRepeteMesmoDia.Valor))
				        {
				        // AddMonths clamps to the month's last day, so a start on the 31st becomes
				        // the 30th or earlier in shorter months; with the box ticked the result is
				        // then moved forward to the original weekday.
				        NovaDataTermino=NovaDataTermino.AddMonths(1);
				        NovaDataInicio=NovaDataInicio.AddMonths(1);
				        NovaDataTermino=GetNextWeekday(NovaDataTermino,dataInicio.DayOfWeek);
				        NovaDataInicio=GetNextWeekday(NovaDataInicio,dataFim.DayOfWeek);
				        }else
				        {
				        NovaDataTermino = dataInicio.AddMonths(i);
				        NovaDataInicio = dataFim.AddMonths(i);	 
				        }
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataTermino,NovaDataInicio);
			            IdsRepeticao.Add(ome);
			            // The reminder uses NovaDataTermino, which in this branch holds the copy's
			            // start.
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataTermino.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataTermino, ome);
				    }
		        }
		        else if(BuscaCampo("agen_repete").Valor.ToString()=="Anualmente")
		        {
		            NovaDataInicio=dataInicio;
		            NovaDataTermino=dataFim;
			        for(int i = 1; i <= QtdeDias ; i ++)
				    {
				        if(Convert.ToBoolean(CampoRepeteMesmoDia.Valor))
				        {
				            // AddYears moves the 29th of February to the 28th in non-leap years;
				            // the weekday adjustment then applies as in the fifteen-day rule.
				            NovaDataInicio=NovaDataInicio.AddYears(1);
				            NovaDataTermino=NovaDataTermino.AddYears(1);
			                NovaDataInicio=GetNextWeekday(NovaDataInicio, dataInicio.DayOfWeek);
		                    NovaDataTermino=GetNextWeekday(NovaDataTermino, dataFim.DayOfWeek);
				        }else
				        {
				            NovaDataInicio = dataInicio.AddYears(i);
				            NovaDataTermino = dataFim.AddYears(i);
				        }
				int ome = await DuplicarAgenda(idRegistro,dados,NovaDataInicio,NovaDataTermino);
			            IdsRepeticao.Add(ome);
			            Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString() + " - Agendado para "+NovaDataInicio.ToString("dddd, dd MMMM yyyy HH:mm"), NovaDataInicio, ome);
				    }
		        }
		        // Only a series with copies is linked. The id list is rendered in braces, e.g. ids
		        // 12, 13 and 14 become "{12,13,14}", and the same string is written to every row
		        // of the series.
		        if(IdsRepeticao.Count>1)
		        {
		           StringBuilder listaIds = new StringBuilder();
		           foreach(int i in IdsRepeticao)
		           {
		               listaIds.Append(i.ToString()+",");
		           }
		           // The braces are added around the comma-joined ids and the trailing comma is
		           // removed, leaving "12,13,14" wrapped as "{12,13,14}".
		           listaIds.Insert(0, "{");
		           listaIds.Remove(listaIds.Length-1,1);
		           listaIds.Insert(listaIds.Length, "}");
		           int[] arrayFromList=IdsRepeticao.ToArray();
			        for(int i = 0; i < arrayFromList.Length ; i ++)
				    {
		                // The statement and both parameters are set again on each pass, one UPDATE
		                // per row id.
		                dados.Sql="UPDATE agenda SET agen_repete_ids=@agen_repete_ids WHERE agen_id=@agen_id";
		                dados.AddParameter("@agen_repete_ids",listaIds.ToString());
		                dados.AddParameter("@agen_id",arrayFromList[i]);
		                await dados.ExecuteQuery();
				    }
		        }
		    }
		    catch(Exception newException)
		    {
		        DraroVio.Logs.SystemLog.Write(newException);
		        throw newException;
		    }
		    // A CRM entry is written only on insert and only when a client is chosen; it
		    // references the original row id, not the copies.
		    if (!isEditar && CampoCliente.Valor != DBNull.Value)
			{
				Classes.CRM crm = new Classes.CRM();
				crm.time_agen_id = idRegistro;
				crm.cli_id = Convert.ToInt32(CampoCliente.Valor);
				var result = ((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList();            
				crm.time_assunto = ((DraroVio.UI.Form.CampoComboBoxItem)result[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao;
				crm.cola_id = Convert.ToInt32(DraroVio.AccessControl.UserSession.UserID);
				crm.time_mensagem = "Titulo: " + CampoTitulo.Valor?.ToString() + " - Descrição: " + CampoDescricao.Valor?.ToString() + " - Agendado para " + Convert.ToDateTime(CampoDataNormalInicio.Valor).ToString("dddd, dd MMMM yyyy HH:mm") + " por " + DraroVio.AccessControl.UserSession.UserName;

				await crm.InserirCRMCompromisso(dados);
			}
		   // Schedules the reminder for the original row at its start time, keyed by its row id.
		   Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString()+ " - Agendado para "+Convert.ToDateTime(CampoDataNormalInicio.Valor).ToString("dddd, dd MMMM yyyy HH:mm"), Convert.ToDateTime(CampoDataNormalInicio.Valor), idRegistro);
		}
		
		/// <summary>
		/// Returns the first date on or after start that falls on day. With DayOfWeek numbered
		/// Sunday 0 to Saturday 6, a Wednesday start (3) and a Monday target (1) give (1-3+7)%7 = 5
		/// days; the same weekday gives 0, so start is returned unchanged. The time of day is kept.
		/// </summary>
		public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
		{
		    int daysToAdd = ((int) day - (int) start.DayOfWeek + 7) % 7;
		    return start.AddDays(daysToAdd);
		}
		
		/// <summary>
		/// Runs after an edit is saved. It resolves the series root and then copies title, text,
		/// destination user, color, type, client and contact to every row of the series; start and
		/// end are not touched here. It then updates the CRM entry and replaces the device
		/// reminder.
		/// </summary>
		protected override async Task AtualizarDados(DraroVio.Dados.SQLite.Data dados, int idRegistro)
		{
		    try
		    {
				// A copy stores its root id in agen_agen_id, while the root itself leaves it null;
				// this lookup tells the two apart.
				dados.Sql = "SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id";
				dados.AddParameter("@agen_id", idRegistro);
				var row = await dados.GetFirstRow();
				if (row["agen_agen_id"] != DBNull.Value)
				{
					IdPai = Convert.ToInt32(row["agen_agen_id"].ToString());
				}
				else
				{
					IdPai = idRegistro;
				}
				if (string.Empty == string.Empty)
		        {
					// Matches the root row and all rows that point to it. Editing copy 13 of root
					// 12 therefore updates rows 12, 13, 14 and so on alike.
					dados.Sql = @"UPDATE agenda SET agen_titulo=@agen_titulo,agen_texto=@agen_texto,agen_cola_id_dst=@agen_cola_id_dst,"
						+ "agen_cor=@agen_cor,agen_tipo=@agen_tipo,agen_cont_id=@agen_cont_id,agen_cola_id=@agen_cola_id,agen_datahora_modificacao=datetime('now','localtime') "
						+ "WHERE agen_agen_id=@agen_agen_id OR agen_id=@agen_agen_id";
					if (IdPai != 0)
					{
						dados.AddParameter("@agen_agen_id", IdPai);
					}
					else
					{
						dados.AddParameter("@agen_agen_id", DBNull.Value);
					}
					// Calls ToString on the title and description without a null check, so a null
					// Valor throws here and is logged and rethrown below.
					dados.AddParameter("@agen_titulo", CampoTitulo.Valor.ToString());
				    dados.AddParameter("@agen_texto",CampoDescricao.Valor.ToString());
				    dados.AddParameter("@agen_cola_id_dst", DraroVio.AccessControl.UserSession.UserID);
				    dados.AddParameter("@agen_cor", cor);
				    dados.AddParameter("@agen_tipo", ((DraroVio.UI.Form.CampoComboBoxItem)CampoTipoCompromisso.cmb.SelectedItem).Descricao.ToString());
				    // An empty client or contact is stored as NULL instead of being converted.
				    if (CampoCliente.Valor != DBNull.Value)
				    {
					    dados.AddParameter("@agen_cont_id", Convert.ToInt32(CampoCliente.Valor.ToString()));
				    }
				    else
				    {
					    dados.AddParameter("@agen_cont_id", DBNull.Value);
				    }

				    if (CampoContato.Valor != DBNull.Value)
				    {
					    dados.AddParameter("@agen_cola_id", Convert.ToInt32(CampoContato.Valor.ToString()));
				    }
				    else
				    {
					    dados.AddParameter("@agen_cola_id", DBNull.Value);
				    }

				    await dados.ExecuteQuery();
				}
		    }
		    catch(Exception exc)
		    {
		        DraroVio.Logs.SystemLog.Write(exc);
		        throw exc;
		    }

		    // On edit with a client chosen, updates the CRM entry linked to the current record,
		    // passing the start date.
		    if (isEditar && CampoCliente.Valor != DBNull.Value)
			{
				Classes.CRM crm = new Classes.CRM();
				crm.time_agen_id = RegistroId;
				crm.cli_id = Convert.ToInt32(CampoCliente.Valor);
				crm.time_assunto = ((DraroVio.UI.Form.CampoComboBoxItem)CampoTipoCompromisso.cmb.SelectedItem).Descricao;
				crm.cola_id = Convert.ToInt32(DraroVio.AccessControl.UserSession.UserID);
				crm.time_mensagem = "Titulo: " + CampoTitulo.Valor?.ToString() + " - Descrição: " + CampoDescricao.Valor?.ToString() + " - Agendado para " + Convert.ToDateTime(CampoDataNormalInicio.Valor).ToString("dddd, dd MMMM yyyy HH:mm") + " por " + DraroVio.AccessControl.UserSession.UserName;

				await crm.UpdateCRMCompromisso(Convert.ToDateTime(CampoDataNormalInicio.Valor), dados);
			}
		    
		   //Recria o lembrete no dispositivo
		   DraroVio.Notification.CancelNotification(idRegistro);
		   // The existing reminder for this id is cancelled first so the rescheduled one replaces
		   // it. Only this row's reminder is recreated, not those of other rows in the series.
		   Notification.SendLocalNotificationScheduled("Agenda SV: "+((DraroVio.UI.Form.CampoComboBoxItem)((IEnumerable<object>)CampoTipoCompromisso.cmb.DataSource).ToList()[Convert.ToInt32(CampoTipoCompromisso.Valor)]).Descricao, CampoDescricao.Valor?.ToString()+ " - Agendado para "+Convert.ToDateTime(CampoDataNormalInicio.Valor).ToString("dddd, dd MMMM yyyy HH:mm"), Convert.ToDateTime(CampoDataNormalInicio.Valor), idRegistro);
		}

		/// <summary>
		/// Copies every listed column of row IdAgenda into a new row, overriding start and end and
		/// setting agen_agen_id to IdAgenda so the copy points back to the original. It reuses the
		/// caller's Data object, replacing its SQL text each time.
		/// </summary>
		private async Task<int> DuplicarAgenda(int IdAgenda,DraroVio.Dados.SQLite.Data D, DateTime NovaDataInicio, DateTime NovaDataTermino)
		{
			D.Sql="SELECT agen_id FROM agenda ORDER BY agen_id DESC LIMIT 1";
			await D.GetInteger();
			
			D.Sql = "INSERT INTO agenda (agen_clie_id,agen_titulo,agen_inicio,agen_termino,agen_onde,agen_texto,agen_cont_id,agen_cola_id,agen_cola_id_org,agen_cola_id_dst,agen_status,agen_cor,agen_tipo,agen_repete,agen_agen_id,agen_agti_id,agen_repete_qtde,ys_cola_id ) ";
			D.Sql += "SELECT agen_clie_id,agen_titulo,@agen_inicio,@agen_termino,agen_onde,agen_texto,agen_cont_id,agen_cola_id,agen_cola_id_org,agen_cola_id_dst,agen_status,agen_cor,agen_tipo,agen_repete,@agen_agen_id,agen_agti_id,agen_repete_qtde,ys_cola_id ";
			D.Sql += "FROM agenda WHERE agen_id=@agen_id";
			
			D.AddParameter("@agen_inicio",NovaDataInicio);
			D.AddParameter("@agen_termino",NovaDataTermino);
			D.AddParameter("@agen_agen_id",IdAgenda);
			D.AddParameter("@agen_id",IdAgenda);
			await D.ExecuteQuery();
			// The new row's id is taken as the largest agen_id in the table after the insert.
			D.Sql="SELECT agen_id FROM agenda ORDER BY agen_id DESC LIMIT 1";
			return await D.GetInteger();
		}

		/// <summary>
		/// Runs each time the page is shown. On the first show of an insert it sets defaults; on
		/// edit it locks the repetition controls and loads the stored count. It then hides the
		/// count for "Nunca" and hooks the client change handler.
		/// </summary>
		protected override async void OnAppearing()
		{
			isSaved=false;
			if (Operacao == DraroVio.UI.Form.FormOperacao.INSERIR && FirstOpen)
			{
				// Dates are assigned as text in dd/MM/yyyy HH:mm form, with the end one hour after
				// now; existing values are kept.
				if(CampoDataNormalTermino.Valor==null)
					CampoDataNormalTermino.Valor = DateTime.Now.AddHours(1.0).ToString("dd/MM/yyyy HH:mm");
				if(CampoDataNormalInicio.Valor==null)
					CampoDataNormalInicio.Valor = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

				// Default status, type index and repetition rule for a new appointment.
				CampoStatus.Valor = "Emaberto";
				CampoTipoCompromisso.Valor = 1;
				
				BuscaCampo("agen_repete").Valor="Nunca";
			
				FirstOpen = false;
			}
			else if (Operacao == DraroVio.UI.Form.FormOperacao.ALTERAR)
			{
				idEdit = RegistroId;
				// On edit the repetition rule, the same-weekday box and the count cannot be
				// changed; only AtualizarDados' text fields flow to the series.
				CampoRepete.cmb.IsEnabled=false;
				CampoRepeteMesmoDia.IsEnabled=false;
				CampoQtdeRepete.txt.IsReadOnly=true;
				using(DraroVio.Dados.SQLite.Data dados = new DraroVio.Dados.SQLite.Data())
	    	    {
	    	        dados.Sql="SELECT agen_repete_qtde FROM agenda WHERE agen_id=@agen_id";
	    	        dados.AddParameter("@agen_id",RegistroId);
	    	        // Loads the stored repetition count of this row as text.
	    	        CampoQtdeRepete.Valor=(await dados.GetInteger()).ToString();
	    	    }
				
				// Rows whose series count is above 1 also get their dates and status locked.
				if (CampoQtdeRepete.Valor != DBNull.Value && Convert.ToInt32(CampoQtdeRepete.Valor.ToString()) > 1)
				{
					CampoDataNormalInicio.txt.IsReadOnly = true;
					CampoDataNormalTermino.txt.IsReadOnly = true;
					CampoStatus.cmb.IsEnabled=false;
				}
			}
			if(BuscaCampo("agen_repete").Valor.ToString()=="Nunca")
				    CampoQtdeRepete.IsVisible=false;
			// This handler is attached each time the page appears. It clears the contact, points
			// the contact lookup at the newly chosen client, and then preselects the contact
			// returned by ContatoModel.BuscaContato.
			CampoCliente.OnEscolhaChanged += async delegate (object sender, string e)
			{
				if (CampoContato != null)
				{
					CampoContato.Valor = DBNull.Value;
					CampoContato.txt.Text = string.Empty;

					// An empty selection sets clienteID to 0, so the contact query filters on
					// cola_cont_id=0.
					if (string.IsNullOrEmpty(e))
					{
						clienteID = 0;
					}
					else
					{
						// Reads the client id from the lookup's Info row rather than from e.
						clienteID = Convert.ToInt32(CampoCliente.Info["cont_id"].ToString());
						CampoContato.IsVisible = true;
					}

					Classes.ContatoModel contato = new Classes.ContatoModel();
					
					// The client id is concatenated into the query as an integer.
					CampoContato.MudarConsultaGrid = @"SELECT cola_id,cola_nome,cola_email2,cont_nome_fantasia 
                                                   FROM colaborador 
                                                   INNER JOIN conta ON (cont_id=cola_cont_id)
                                                   WHERE cola_tipo='CONTATO'
                                                   AND colaborador.excluido=0  AND cola_cont_id=" + clienteID;

					// When BuscaContato finds a contact for the client, its id becomes the contact
					// field's value.
					if (await contato.BuscaContato(clienteID))
					{
						CampoContato.Valor = contato.Cola_id;
					}
				}
			};
		}
	}
}
