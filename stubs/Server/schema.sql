-- Stand-in for the company server's tenant database: every table and column the app's SQL
-- uses, with the physical names the phone's Data rewrite gives (public__, mobile__, nordelio__, neo__;
-- tenant tables bare). The server adds the ys_ bookkeeping columns, the lixeira__ tables, the triggers
-- and the XSD from this file and neo__sync_table (TenantDb.cs).

-- sync and access
CREATE TABLE neo__sync_table (syta_id INTEGER PRIMARY KEY, syta_schema TEXT, syta_table TEXT, syta_sync_order INTEGER,
  syta_dir_client_server BOOLEAN NOT NULL DEFAULT 0, syta_dir_server_client BOOLEAN NOT NULL DEFAULT 1, syta_syst_id INTEGER);
CREATE TABLE permissao (perm_cola_id INTEGER, perm_modu_id INTEGER, perm_acao_id INTEGER, perm_permissao BOOLEAN,
  perm_restrito BOOLEAN, perm_ids_colaboradores TEXT);

-- the tenant company and global reference tables
CREATE TABLE public__cliente (clie_id INTEGER PRIMARY KEY, clie_schema TEXT, clie_nome_fantasia TEXT, clie_razao_social TEXT,
  clie_cnpj_cpf TEXT, clie_website TEXT, clie_endereco TEXT, clie_numero TEXT, clie_bairro TEXT, clie_cidade TEXT, clie_cep TEXT,
  clie_uf TEXT, clie_fax TEXT, clie_caminho_logo_relatorio TEXT, clie_logo_relatorio TEXT, clie_cola_id_portal INTEGER,
  clie_dias_teste_liberado INTEGER, clie_raio_permitir_checkin NUMERIC, clie_atualizar_mvs_tabelas TEXT DEFAULT '{}',
  clie_prod_inativo BOOLEAN NOT NULL DEFAULT 0, clie_indu_inat BOOLEAN NOT NULL DEFAULT 0, clie_exigir_senha BOOLEAN NOT NULL DEFAULT 0,
  clie_sinc_abrir BOOLEAN NOT NULL DEFAULT 0, clie_incrementar_embalagem BOOLEAN NOT NULL DEFAULT 0,
  clie_emitir_sem_estoque BOOLEAN NOT NULL DEFAULT 0, clie_mostra_alerta_estoque BOOLEAN NOT NULL DEFAULT 0,
  clie_st_com_ipi BOOLEAN NOT NULL DEFAULT 0, clie_msg_produto_adicionado BOOLEAN NOT NULL DEFAULT 0,
  clie_permitir_item_repetido BOOLEAN NOT NULL DEFAULT 0, clie_mostrar_ultimo_preco BOOLEAN NOT NULL DEFAULT 0,
  clie_mostrar_preco_bruto BOOLEAN NOT NULL DEFAULT 0, clie_desconto_preco_tabela BOOLEAN NOT NULL DEFAULT 0,
  clie_emitir_mesma_tabela BOOLEAN NOT NULL DEFAULT 0, clie_mostrar_industrias_relacionadas BOOLEAN NOT NULL DEFAULT 0,
  clie_emissor_pedido_novo BOOLEAN NOT NULL DEFAULT 0, clie_atualizar_parcelas_pedido BOOLEAN NOT NULL DEFAULT 0,
  clie_cliente_por_categoria BOOLEAN NOT NULL DEFAULT 0, clie_nao_vender_limite_credito BOOLEAN NOT NULL DEFAULT 0,
  clie_data_faturamento_pedido BOOLEAN NOT NULL DEFAULT 0, clie_enviar_orcamento_industria BOOLEAN NOT NULL DEFAULT 0,
  clie_bloquear_ao_enviar BOOLEAN NOT NULL DEFAULT 0, clie_bloquear_ao_sincronizar BOOLEAN NOT NULL DEFAULT 0,
  clie_industria_inativa BOOLEAN NOT NULL DEFAULT 0, clie_ident_clie_nome INTEGER DEFAULT 0, clie_movel_notificacao TEXT,
  clie_nao_emitir_status TEXT DEFAULT '');
CREATE TABLE public__fin_cobranca (cobr_id INTEGER PRIMARY KEY, cobr_pago INTEGER, cobr_datahora_emissao DATETIME);
CREATE TABLE public__servico (serv_id INTEGER PRIMARY KEY, serv_svd BOOLEAN, serv_plano TEXT);
CREATE TABLE public__cliente_x_servico (cxse_id INTEGER PRIMARY KEY, cxse_clie_id INTEGER, cxse_serv_id INTEGER, cxse_qtde INTEGER);
CREATE TABLE public__servico_x_cota (sxco_id INTEGER PRIMARY KEY, sxco_serv_id INTEGER, sxco_modu_id INTEGER, sxco_qtde_max INTEGER,
  sxco_qtde_sql TEXT, sxco_mensal BOOLEAN);
CREATE TABLE public__cliente_x_cota (cxco_id INTEGER PRIMARY KEY, cxco_clie_id INTEGER, cxco_modu_id INTEGER, cxco_qtde INTEGER);
CREATE TABLE public__pedido_opcoes (peop_id INTEGER PRIMARY KEY, peop_nome TEXT, peop_default TEXT, excluido INTEGER NOT NULL DEFAULT 0);
CREATE TABLE nordelio__cep_estado (esta_id INTEGER PRIMARY KEY, esta_sigla TEXT, esta_nome TEXT);
CREATE TABLE nordelio__cep_cidade (cida_id INTEGER PRIMARY KEY, cida_nome TEXT, cida_esta_id INTEGER);

-- configuration (menu, grids, forms, dashboards, reports); rows come with later issues
CREATE TABLE mobile__menu_grupo (megr_id INTEGER PRIMARY KEY, megr_nome TEXT, megr_ordem INTEGER);
CREATE TABLE mobile__menu_item (menu_id INTEGER PRIMARY KEY, menu_megr_id INTEGER, menu_nome TEXT, menu_icone TEXT, menu_url TEXT,
  menu_tipo_pagina TEXT, menu_modu_id INTEGER, menu_acao_id INTEGER, menu_status TEXT, menu_sistema TEXT, menu_ordem INTEGER);
CREATE TABLE mobile__grade (grad_id INTEGER PRIMARY KEY, grad_titulo TEXT, grad_sql_consulta TEXT, grad_tabela TEXT,
  grad_chave_primaria TEXT, grad_modu_id INTEGER, grad_form_page_url TEXT, grad_genero TEXT, grad_entidade_nome TEXT,
  grad_entidade_nome_plural TEXT, grad_sql_exclusao TEXT, grad_ordem_padrao TEXT);
CREATE TABLE mobile__grade_coluna (grco_id INTEGER PRIMARY KEY, grco_grad_id INTEGER, grco_campo TEXT, grco_rotulo TEXT, grco_modo TEXT,
  grco_ordem INTEGER NOT NULL DEFAULT 0, grco_formato TEXT, grco_ativo BOOLEAN NOT NULL DEFAULT 1, grco_removivel BOOLEAN NOT NULL DEFAULT 0,
  grco_buscavel BOOLEAN NOT NULL DEFAULT 0, grco_ordenavel BOOLEAN NOT NULL DEFAULT 0, grco_filtro TEXT, grco_filtro_formato TEXT,
  grco_filtro_valor_nulo TEXT, grco_modu_id INTEGER, grco_acao_id INTEGER);
CREATE TABLE mobile__form (form_id INTEGER PRIMARY KEY, form_titulo TEXT, form_tabela TEXT, form_chave_primaria TEXT, form_modu_id INTEGER);
CREATE TABLE mobile__form_grupo (fogr_id INTEGER PRIMARY KEY, fogr_form_id INTEGER, fogr_nome TEXT, fogr_ordem INTEGER);
CREATE TABLE mobile__form_campo (foca_id INTEGER PRIMARY KEY, foca_form_id INTEGER, foca_fogr_id INTEGER, foca_rotulo TEXT, foca_tipo TEXT,
  foca_campo_db TEXT, foca_obrigatorio BOOLEAN NOT NULL DEFAULT 0, foca_ordem INTEGER, foca_removivel BOOLEAN NOT NULL DEFAULT 0,
  foca_dica TEXT, foca_expressao_regular TEXT, foca_data_source TEXT, foca_modu_id INTEGER, foca_acao_id INTEGER);
CREATE TABLE mobile__form_campo_multi (fcmc_id INTEGER PRIMARY KEY, fcmc_foca_id INTEGER, fcmc_tipo TEXT, fcmc_rotulo TEXT,
  fcmc_obrigatorio BOOLEAN NOT NULL DEFAULT 0, fcmc_maxlength INTEGER, fcmc_campo_db TEXT, fcmc_dica TEXT, fcmc_datasource TEXT,
  fcmc_ordem INTEGER);
CREATE TABLE mobile__dashboard (dash_id INTEGER PRIMARY KEY, dash_titulo TEXT, dash_grad_id INTEGER, dash_form_id INTEGER, dash_modu_id INTEGER);
CREATE TABLE mobile__dashboard_painel (dapa_id INTEGER PRIMARY KEY, dapa_dash_id INTEGER, dapa_ordem INTEGER, dapa_titulo TEXT,
  dapa_icone TEXT, dapa_sql TEXT, dapa_sql_exclusao TEXT, dapa_campo_titulo TEXT, dapa_campo_subtitulo TEXT, dapa_campo_email TEXT,
  dapa_campo_telefone TEXT, dapa_principal BOOLEAN NOT NULL DEFAULT 0, dapa_manipulado INTEGER NOT NULL DEFAULT 0);
CREATE TABLE mobile__dashboard_grupo (dagr_id INTEGER PRIMARY KEY, dagr_dapa_id INTEGER, dagr_nome TEXT, dagr_ordem INTEGER);
CREATE TABLE mobile__dashboard_resumo (dare_id INTEGER PRIMARY KEY, dare_dagr_id INTEGER, dare_rotulo TEXT, dare_campo_bd TEXT,
  dare_tipo TEXT, dare_datasource TEXT, dare_modu_id INTEGER, dare_ordem INTEGER);
CREATE TABLE mobile__relatorio (rela_id INTEGER PRIMARY KEY, rela_titulo TEXT, rela_sql TEXT, rela_modu_id INTEGER);
CREATE TABLE mobile__relatorio_coluna (reco_id INTEGER PRIMARY KEY, reco_rela_id INTEGER, reco_campo TEXT, reco_rotulo TEXT, reco_modo TEXT,
  reco_ordem INTEGER, reco_formato TEXT, reco_ativo BOOLEAN NOT NULL DEFAULT 1, reco_buscavel BOOLEAN NOT NULL DEFAULT 0,
  reco_ordenavel BOOLEAN NOT NULL DEFAULT 0, reco_filtro TEXT, reco_somavel BOOLEAN NOT NULL DEFAULT 0);
CREATE TABLE grade_layout_mobile (glmo_id INTEGER PRIMARY KEY, glmo_grco_id INTEGER, glmo_ativo BOOLEAN, glmo_cola_id INTEGER);
CREATE TABLE form_layout_mobile (flmo_id INTEGER PRIMARY KEY, flmo_foca_id INTEGER, flmo_ativo BOOLEAN, flmo_cola_id INTEGER);
CREATE TABLE pedido_layout (pela_id INTEGER PRIMARY KEY, pela_forn_id INTEGER, pela_peop_id INTEGER, pela_valor TEXT);

-- accounts: clients, suppliers, carriers; users and contacts
-- (the customer and contact forms set no kind: a conta the app adds is a CLIENTE, a colaborador a CONTATO;
-- a contact's birthday is the form's text dd/mm)
CREATE TABLE zona (zona_id INTEGER PRIMARY KEY, zona_nome TEXT);
CREATE TABLE segmento (segm_id INTEGER PRIMARY KEY, segm_nome TEXT);
CREATE TABLE conta (cont_id INTEGER PRIMARY KEY, cont_tipo TEXT DEFAULT 'CLIENTE', cont_pessoa TEXT, cont_codigo TEXT, cont_nome_fantasia TEXT,
  cont_razao_social TEXT, cont_cnpj_cpf TEXT, cont_inscricao_estadual TEXT, cont_inscricao_municipal TEXT, cont_rg TEXT, cont_suframa TEXT,
  cont_endereco TEXT, cont_numero TEXT, cont_complemento TEXT, cont_bairro TEXT, cont_cep TEXT, cont_cidade TEXT, cont_uf TEXT,
  cont_pais TEXT, cont_cida_id INTEGER, cont_zona_id INTEGER, cont_telefone TEXT, cont_telefone2 TEXT, cont_whatsapp TEXT, cont_fax TEXT,
  cont_email TEXT, cont_email_nfe TEXT, cont_status TEXT, cont_origem TEXT, cont_obs TEXT, cont_observacao_pedido TEXT,
  cont_observacao_privada TEXT, cont_info_bancaria TEXT, cont_info_comercial TEXT, cont_endereco_entrega TEXT,
  cont_endereco_cobranca TEXT, cont_latitude NUMERIC, cont_longitude NUMERIC, cont_limite_credito NUMERIC, cont_comissao NUMERIC,
  cont_comissao_pct_fatura NUMERIC, cont_comissao_tipo TEXT, cont_validar_embalagem BOOLEAN DEFAULT 0,
  cont_usar_ultimo_preco_venda BOOLEAN DEFAULT 0, cont_logomarca TEXT, cont_casas_decimais INTEGER DEFAULT 2);
CREATE TABLE colaborador (cola_id INTEGER PRIMARY KEY, cola_nome TEXT, cola_email TEXT, cola_email2 TEXT, cola_telefone TEXT,
  cola_celular TEXT, cola_senha TEXT, cola_data_aniversario TEXT, cola_tipo TEXT DEFAULT 'CONTATO', cola_cont_id INTEGER,
  cola_comprador BOOLEAN DEFAULT 0, cola_tipo_visualizacao_grade TEXT);
CREATE TABLE cliente_x_preposto (cxpr_id INTEGER PRIMARY KEY, cxpr_cont_id INTEGER, cxpr_cola_id INTEGER);
CREATE TABLE preposto_x_zona (pxzo_id INTEGER PRIMARY KEY, pxzo_cola_id INTEGER, pxzo_zona_id INTEGER);
CREATE TABLE preposto_x_fornecedor (pxfo_id INTEGER PRIMARY KEY, pxfo_cola_id INTEGER, pxfo_cont_id INTEGER, pxfo_desconto NUMERIC,
  pxfo_alterar_preco BOOLEAN DEFAULT 0, pxfo_tabela NUMERIC);
CREATE TABLE cliente_x_fornecedor (cxfo_id INTEGER PRIMARY KEY, cxfo_clie_id INTEGER, cxfo_forn_id INTEGER, cxfo_tapr_id INTEGER);
CREATE TABLE cliente_x_fornecedor_codigo (cxfc_id INTEGER PRIMARY KEY, cxfo_cclie_id INTEGER, cxfo_cforn_id INTEGER,
  cxfo_clie_id INTEGER, cxfo_codigo TEXT);
CREATE TABLE cliente_x_transportadora (cxtr_id INTEGER PRIMARY KEY, cxtr_clie_id INTEGER, cxtr_tran_id INTEGER);
CREATE TABLE conta_x_segmento (cxsg_id INTEGER PRIMARY KEY, cxse_cont_id INTEGER, cxse_segm_id INTEGER);

-- products
CREATE TABLE produto_categoria (prca_id INTEGER PRIMARY KEY, prca_nome TEXT);
CREATE TABLE tabela_preco (tapr_id INTEGER PRIMARY KEY, tapr_nome TEXT, tapr_cont_id INTEGER, tapr_id_base INTEGER);
CREATE TABLE produto (prod_id INTEGER PRIMARY KEY, prod_cont_id INTEGER NOT NULL, prod_codigo TEXT, prod_descricao TEXT, prod_detalhes TEXT,
  prod_preco NUMERIC DEFAULT 0, prod_promocao NUMERIC DEFAULT 0, prod_status TEXT DEFAULT 'AT', prod_embalagem NUMERIC DEFAULT 1,
  prod_unidade TEXT, prod_ipi NUMERIC DEFAULT 0, prod_ipi_reais NUMERIC DEFAULT 0, prod_peso NUMERIC, prod_peso_liquido NUMERIC,
  prod_cor TEXT, prod_marca TEXT, prod_modelo TEXT, prod_ncm TEXT, prod_cod_barras TEXT, prod_codigo_original TEXT,
  prod_localizacao_estoque TEXT, prod_origem TEXT, prod_prca_id INTEGER, prod_tapr_id INTEGER,
  prod_altura NUMERIC, prod_largura NUMERIC, prod_comprimento NUMERIC, prod_espessura NUMERIC,
  prod_estoque NUMERIC, prod_estoque_minimo NUMERIC, prod_estoque_inicial NUMERIC,
  prod_margem NUMERIC, prod_margem_minima NUMERIC, prod_margem_seguranca NUMERIC, prod_markup NUMERIC,
  prod_custo_medio NUMERIC, prod_custo_medio_anterior NUMERIC,
  prod_cod_barras_trib TEXT, prod_cod_barras_interno TEXT, prod_codigo_fornecedor TEXT, prod_cnpj_cpf_fornecedor TEXT,
  prod_referencia TEXT, prod_referencia_agrupamento TEXT, prod_cest TEXT, prod_codigo_beneficio_fiscal TEXT,
  prod_sub_tributaria TEXT, prod_comissao NUMERIC, prod_moeda TEXT, prod_tamanho TEXT, prod_video_url TEXT, prod_url_site TEXT,
  prod_markup_formula TEXT, prod_calculo_custo_medio TEXT, prod_data_lancamento DATETIME, prod_especificacao TEXT, prod_obs TEXT,
  prod_cxgr_grade INTEGER, prod_nfit_id INTEGER, prod_nfcf_id INTEGER, prod_esre_id INTEGER, prod_prpr_id INTEGER);
CREATE TABLE produto_foto (prfo_id INTEGER PRIMARY KEY, prfo_prod_id INTEGER, prfo_url TEXT, prfo_url_thumb TEXT, prfo_nome TEXT,
  prfo_nome_original TEXT, prfo_tamanho TEXT, prfo_ordem INTEGER);
CREATE TABLE produto_st (prst_id INTEGER PRIMARY KEY, prst_prod_id INTEGER, prst_uf TEXT, prst_valor NUMERIC);
CREATE TABLE produto_estoque (pres_id INTEGER PRIMARY KEY, pres_prod_id INTEGER, pres_prod_codigo TEXT, pres_data DATETIME,
  pres_qtde_novo NUMERIC, pres_preco_compra NUMERIC, pres_obs TEXT);
CREATE TABLE estoque_codigo (esto_id INTEGER PRIMARY KEY, esto_prod_codigo TEXT, esto_cont_id INTEGER, esto_estoque NUMERIC,
  esto_preco_ultima_compra NUMERIC);
CREATE TABLE condicao_pagamento (copa_id INTEGER PRIMARY KEY, copa_cont_id INTEGER, copa_nome TEXT, copa_parcelas INTEGER,
  copa_intervalo_dias INTEGER, copa_desconto NUMERIC, copa_pedido_minimo NUMERIC, copa_parcela_minima NUMERIC);

-- orders and quotes
CREATE TABLE pedido_status (pest_id INTEGER PRIMARY KEY, pest_nome TEXT, pest_tipo TEXT, pest_ordem INTEGER, pest_cor TEXT);
CREATE TABLE pedido (pedi_id INTEGER PRIMARY KEY, pedi_tipo TEXT, pedi_orcamento BOOLEAN DEFAULT 0, pedi_rascunho BOOLEAN DEFAULT 0,
  pedi_bloqueado BOOLEAN DEFAULT 0, pedi_cancelado BOOLEAN DEFAULT 0, pedi_calcular_st_sobre_ipi BOOLEAN, pedi_status_envio TEXT,
  pedi_status TEXT, pedi_pest_id INTEGER, pedi_cont_id INTEGER, pedi_forn_id INTEGER, pedi_cont_id_transp INTEGER, pedi_cola_id INTEGER,
  pedi_vitr_id INTEGER, pedi_vice_id INTEGER, pedi_data_cadastro DATETIME, pedi_data_fatura DATETIME, pedi_validade DATETIME,
  pedi_previsao_entrega DATETIME, pedi_desconto NUMERIC DEFAULT 0, pedi_acrescimo NUMERIC DEFAULT 0, pedi_frete_valor NUMERIC DEFAULT 0,
  pedi_dolar NUMERIC DEFAULT 0, pedi_percentual NUMERIC DEFAULT 0, pedi_comissao NUMERIC DEFAULT 0, pedi_comissao_padrao NUMERIC DEFAULT 0,
  pedi_geo_latitude NUMERIC DEFAULT 0, pedi_geo_longitude NUMERIC DEFAULT 0, pedi_condicao TEXT, pedi_desconto_encadeado TEXT,
  pedi_frete TEXT, pedi_obs TEXT, pedi_obs_privada TEXT, pedi_quem_digitou TEXT, pedi_origem TEXT, pedi_origem_saldo TEXT, pedi_nf TEXT,
  pedi_numero_representada TEXT, pedi_numero_talao TEXT, pedi_ordem_compra TEXT, pedi_rastreio_codigo TEXT, pedi_endereco_entrega TEXT,
  pedi_endereco_cobranca TEXT, pedi_descarga_informacao TEXT, pedi_base_calculo_comissao TEXT);
CREATE TABLE pedido_item (peit_id INTEGER PRIMARY KEY, peit_pedi_id INTEGER, peit_prod_id INTEGER, peit_qtde NUMERIC DEFAULT 0,
  peit_qtde_faturada NUMERIC DEFAULT 0, peit_preco NUMERIC DEFAULT 0, peit_preco_real NUMERIC DEFAULT 0, peit_desconto NUMERIC DEFAULT 0,
  peit_ipi NUMERIC DEFAULT 0, peit_ipi_reais NUMERIC DEFAULT 0, peit_st NUMERIC DEFAULT 0, peit_comissao NUMERIC DEFAULT 0,
  peit_cotacao NUMERIC DEFAULT 0, peit_peso NUMERIC, peit_peso_liquido NUMERIC, peit_altura NUMERIC, peit_largura NUMERIC,
  peit_comprimento NUMERIC, peit_embalagem NUMERIC, peit_cor TEXT, peit_moeda TEXT, peit_obs TEXT, peit_dup_id INTEGER,
  peit_localizacao_estoque TEXT);
CREATE TABLE pedido_item_x_grade (pixg_id INTEGER PRIMARY KEY, pixg_peit_id INTEGER, pixg_grade TEXT, pixg_valor NUMERIC,
  pixg_qtde NUMERIC, pixg_ordem INTEGER);
CREATE TABLE pedido_faturamento (pefa_id INTEGER PRIMARY KEY, pefa_pedi_id INTEGER, pefa_data DATETIME, pefa_valor NUMERIC,
  pefa_status TEXT, pefa_valor_recebido NUMERIC, pefa_data_recebimento DATETIME, pefa_nota_fiscal TEXT, pefa_faturado BOOLEAN DEFAULT 0,
  pefa_saldo NUMERIC, pefa_data_agrupamento DATETIME);
CREATE TABLE pedido_parcelas (pepa_id INTEGER PRIMARY KEY, pepa_pedi_id INTEGER, pepa_data DATETIME, pepa_valor NUMERIC, pepa_status TEXT,
  pepa_tipo_documento TEXT, pepa_numero_documento TEXT, pepa_valor_recebido NUMERIC, pepa_data_recebimento DATETIME, pepa_cv_number TEXT);
CREATE TABLE f_lancamento (lanc_id INTEGER PRIMARY KEY, lanc_tipo TEXT, lanc_clie_id INTEGER, lanc_cola_id INTEGER, lanc_forn_id INTEGER,
  lanc_pefa_id INTEGER, lanc_pepa_id INTEGER, lanc_valor NUMERIC, lanc_valor_efetivado NUMERIC, lanc_data_prevista DATETIME,
  lanc_data_efetivado DATETIME, lanc_descricao TEXT, lanc_tipo_documento TEXT, lanc_numero_documento TEXT, lanc_svpag_situacao TEXT,
  lanc_svpag_order_reference TEXT);

-- agenda and CRM
CREATE TABLE agenda_tipo (agti_id INTEGER PRIMARY KEY, agti_nome TEXT);
CREATE TABLE agenda (agen_id INTEGER PRIMARY KEY, agen_agen_id INTEGER, agen_titulo TEXT, agen_texto TEXT, agen_onde TEXT, agen_cor TEXT,
  agen_tipo TEXT, agen_status TEXT, agen_repete TEXT, agen_repete_ids TEXT, agen_repete_qtde INTEGER, agen_inicio DATETIME,
  agen_termino DATETIME, agen_datahora_modificacao DATETIME, agen_dia_todo BOOLEAN DEFAULT 0, agen_cont_id INTEGER, agen_cola_id INTEGER,
  agen_cola_id_org INTEGER, agen_cola_id_dst INTEGER, agen_clie_id INTEGER, agen_agti_id INTEGER);
CREATE TABLE agenda_followup (agfo_id INTEGER PRIMARY KEY, agfo_agen_id INTEGER, agfo_texto TEXT, agfo_datahora DATETIME);
CREATE TABLE timeline (time_id INTEGER PRIMARY KEY, time_clie_id INTEGER, time_agen_id INTEGER, time_pedi_id INTEGER, time_assunto TEXT,
  time_mensagem TEXT, time_origem TEXT, time_data DATETIME);
CREATE TABLE visita_check (vich_id INTEGER PRIMARY KEY, vich_cont_id INTEGER, vich_cola_id INTEGER, vich_check INTEGER,
  vich_data DATETIME, vich_latitude NUMERIC, vich_longitude NUMERIC);
CREATE TABLE visita (visi_id INTEGER PRIMARY KEY, visi_cont_id INTEGER, visi_agen_id INTEGER, visi_vich_id_in INTEGER,
  visi_vich_id_out INTEGER, visi_motivo_nao_venda TEXT);
-- (an anexo row is dated when it is recorded: the drive's quota, R124000, counts only dated files)
CREATE TABLE anexo (anex_id INTEGER PRIMARY KEY, anex_nome TEXT, anex_caminho TEXT, anex_caminho2 TEXT, anex_tamanho TEXT,
  anex_modu_id INTEGER, anex_origem TEXT, anex_clie_id INTEGER, anex_pedi_id INTEGER, anex_prfo_id INTEGER,
  ys_datahora DATETIME DEFAULT CURRENT_TIMESTAMP);

-- online store
CREATE TABLE vitrine (vitr_id INTEGER PRIMARY KEY, vitr_nome_url TEXT, vitr_status TEXT, vitr_retirar_local BOOLEAN DEFAULT 0,
  vitr_entrega BOOLEAN DEFAULT 0, vitr_servir_mesa BOOLEAN DEFAULT 0, vitr_combinar_entrega BOOLEAN DEFAULT 0,
  vitr_experimentar_loja BOOLEAN DEFAULT 0, vitr_fashion_delivery BOOLEAN DEFAULT 0);
CREATE TABLE vitrine_produto (vipr_id INTEGER PRIMARY KEY, vipr_vitr_id INTEGER, vipr_prod_id INTEGER, vipr_preco NUMERIC,
  vipr_preco_promocao NUMERIC, vipr_descricao TEXT);
CREATE TABLE vitrine_cesta (vice_id INTEGER PRIMARY KEY, vice_tipo_entrega TEXT, vice_nome TEXT, vice_cnpj_cpf TEXT, vice_whatsapp TEXT,
  vice_endereco TEXT, vice_endereco_numero TEXT, vice_endereco_complemento TEXT, vice_endereco_bairro TEXT, vice_endereco_cidade TEXT,
  vice_endereco_uf TEXT, vice_endereco_cep TEXT, vice_forma_pagamento TEXT, vice_frete NUMERIC, vice_desconto NUMERIC,
  vice_pagamento_troco NUMERIC, vice_data_finalizacao DATETIME);

-- what syncs in which direction: 'schemacliente' stands for the tenant's own schema (bare table names); the phone
-- sends (client_server) the tables the app and its forms write
INSERT INTO neo__sync_table (syta_schema, syta_table, syta_sync_order, syta_dir_client_server, syta_dir_server_client) VALUES
 ('public','cliente',1,1,1), ('public','fin_cobranca',2,0,1), ('public','servico',3,0,1), ('public','cliente_x_servico',4,0,1),
 ('public','servico_x_cota',5,0,1), ('public','cliente_x_cota',6,0,1), ('public','pedido_opcoes',7,0,1),
 ('nordelio','cep_estado',8,0,1), ('nordelio','cep_cidade',9,0,1),
 ('mobile','menu_grupo',10,0,1), ('mobile','menu_item',11,0,1), ('mobile','grade',12,0,1), ('mobile','grade_coluna',13,0,1),
 ('mobile','form',14,0,1), ('mobile','form_grupo',15,0,1), ('mobile','form_campo',16,0,1), ('mobile','form_campo_multi',17,0,1),
 ('mobile','dashboard',18,0,1), ('mobile','dashboard_painel',19,0,1), ('mobile','dashboard_grupo',20,0,1),
 ('mobile','dashboard_resumo',21,0,1), ('mobile','relatorio',22,0,1), ('mobile','relatorio_coluna',23,0,1),
 ('schemacliente','zona',30,0,1), ('schemacliente','segmento',31,0,1), ('schemacliente','conta',32,1,1),
 ('schemacliente','colaborador',33,1,1), ('schemacliente','cliente_x_preposto',34,1,1), ('schemacliente','preposto_x_zona',35,0,1),
 ('schemacliente','preposto_x_fornecedor',36,0,1), ('schemacliente','cliente_x_fornecedor',37,0,1),
 ('schemacliente','cliente_x_fornecedor_codigo',38,0,1), ('schemacliente','cliente_x_transportadora',39,0,1),
 ('schemacliente','conta_x_segmento',40,0,1), ('schemacliente','produto_categoria',41,1,1), ('schemacliente','tabela_preco',42,0,1),
 ('schemacliente','produto',43,1,1), ('schemacliente','produto_foto',44,1,1), ('schemacliente','produto_st',45,0,1),
 ('schemacliente','produto_estoque',46,1,1), ('schemacliente','estoque_codigo',47,0,1), ('schemacliente','condicao_pagamento',48,0,1),
 ('schemacliente','pedido_status',49,0,1), ('schemacliente','vitrine',50,1,1), ('schemacliente','vitrine_produto',51,1,1),
 ('schemacliente','vitrine_cesta',52,0,1), ('schemacliente','pedido',53,1,1), ('schemacliente','pedido_item',54,1,1),
 ('schemacliente','pedido_item_x_grade',55,1,1), ('schemacliente','pedido_faturamento',56,1,1), ('schemacliente','pedido_parcelas',57,1,1),
 ('schemacliente','f_lancamento',58,1,1), ('schemacliente','agenda_tipo',59,0,1), ('schemacliente','agenda',60,1,1),
 ('schemacliente','agenda_followup',61,1,1), ('schemacliente','timeline',62,1,1), ('schemacliente','visita_check',63,1,1),
 ('schemacliente','visita',64,1,1), ('schemacliente','anexo',65,1,1), ('schemacliente','grade_layout_mobile',66,1,1),
 ('schemacliente','form_layout_mobile',67,1,1), ('schemacliente','pedido_layout',68,1,1);
