-- Stand-in for the company server's tenant data: one tenant on a trial, its user with an
-- account and permissions, and a few customers, suppliers, products, orders, quotes, agenda
-- entries and a showcase; then the configuration rows the pages read (menu, grids, forms, reports,
-- dashboards).

INSERT INTO public__cliente (clie_id, clie_schema, clie_nome_fantasia, clie_razao_social, clie_cnpj_cpf, clie_website, clie_endereco,
  clie_numero, clie_bairro, clie_cidade, clie_cep, clie_uf, clie_fax, clie_caminho_logo_relatorio, clie_cola_id_portal,
  clie_dias_teste_liberado, clie_raio_permitir_checkin, clie_atualizar_mvs_tabelas,
  clie_prod_inativo, clie_indu_inat, clie_exigir_senha, clie_sinc_abrir, clie_incrementar_embalagem, clie_emitir_sem_estoque,
  clie_mostra_alerta_estoque, clie_st_com_ipi, clie_msg_produto_adicionado, clie_permitir_item_repetido, clie_mostrar_ultimo_preco,
  clie_mostrar_preco_bruto, clie_desconto_preco_tabela, clie_emitir_mesma_tabela, clie_mostrar_industrias_relacionadas,
  clie_emissor_pedido_novo, clie_atualizar_parcelas_pedido, clie_cliente_por_categoria, clie_nao_vender_limite_credito,
  clie_data_faturamento_pedido, clie_enviar_orcamento_industria, clie_bloquear_ao_enviar, clie_bloquear_ao_sincronizar,
  clie_industria_inativa, clie_ident_clie_nome, clie_movel_notificacao, clie_nao_emitir_status)
VALUES (1, 'demo', 'Demo Representações', 'Demo Representações Comerciais Ltda', '12.345.678/0001-95', 'demo.example',
  'Rua das Flores', '100', 'Centro', 'Curitiba', '80010-000', 'PR', '', NULL, 2,
  15, 500, '{}',
  0, 0, 0, 0, 0, 1,
  1, 0, 1, 0, 1,
  0, 0, 0, 1,
  1, 1, 0, 0,
  0, 0, 0, 0,
  0, 0, '', '');

INSERT INTO public__pedido_opcoes (peop_id, peop_nome, peop_default) VALUES (2, 'Mostrar logotipo', 'checked'), (21, 'Observação padrão', '');
INSERT INTO nordelio__cep_estado (esta_id, esta_sigla, esta_nome) VALUES (1, 'PR', 'Paraná'), (2, 'SP', 'São Paulo');
INSERT INTO nordelio__cep_cidade (cida_id, cida_nome, cida_esta_id) VALUES (1, 'Curitiba', 1), (2, 'Londrina', 1), (3, 'São Paulo', 2);

-- the user, who signs in with the account in server.sql
INSERT INTO colaborador (cola_id, cola_nome, cola_email, cola_telefone, cola_celular, cola_tipo, cola_comprador, cola_tipo_visualizacao_grade)
VALUES (2, 'Vera Demo', 'vera@demo.example', '(41) 3000-0000', '(41) 99999-0000', 'ADMINISTRADOR', 0, 'Normal');

-- every action the app checks (1 open, 2 view, 3 insert, 4 edit, 5 delete, 10, 19 status) on every module id
WITH RECURSIVE m(id) AS (SELECT 1 UNION ALL SELECT id + 1 FROM m WHERE id < 200),
  modulo(id) AS (SELECT id FROM m UNION SELECT 1009 UNION SELECT 20008),
  acao(id) AS (VALUES (1), (2), (3), (4), (5), (10), (19))
INSERT INTO permissao SELECT 2, modulo.id, acao.id, 1, 0, NULL FROM modulo, acao;

INSERT INTO zona (zona_id, zona_nome) VALUES (1, 'Capital'), (2, 'Interior');
INSERT INTO conta (cont_id, cont_tipo, cont_pessoa, cont_codigo, cont_nome_fantasia, cont_razao_social, cont_cnpj_cpf, cont_endereco,
  cont_numero, cont_bairro, cont_cep, cont_cidade, cont_uf, cont_cida_id, cont_zona_id, cont_telefone, cont_email, cont_status,
  cont_limite_credito, cont_casas_decimais, ys_cola_id) VALUES
 (1, 'FORNECEDOR', 'PJ', 'F1', 'Tecidos Aurora', 'Aurora Indústria Têxtil Ltda', '11.222.333/0001-81', 'Av. Industrial', '500',
  'CIC', '81000-000', 'Curitiba', 'PR', 1, 1, '(41) 3222-1000', 'vendas@aurora.example', 'Ativo', 0, 2, 2),
 (2, 'FORNECEDOR', 'PJ', 'F2', 'Calçados Boa Vista', 'Boa Vista Calçados S.A.', '22.333.444/0001-81', 'Rua do Couro', '12',
  'Centro', '86010-000', 'Londrina', 'PR', 2, 2, '(43) 3333-2000', 'comercial@boavista.example', 'Ativo', 0, 2, 2),
 (3, 'CLIENTE', 'PJ', 'C1', 'Loja Primavera', 'Primavera Comércio de Roupas Ltda', '33.444.555/0001-81', 'Rua XV de Novembro', '800',
  'Centro', '80020-310', 'Curitiba', 'PR', 1, 1, '(41) 3030-3030', 'compras@primavera.example', 'Ativo', 20000, 2, 2),
 (4, 'CLIENTE', 'PJ', 'C2', 'Mercado Sol Nascente', 'Sol Nascente Supermercados Ltda', '44.555.666/0001-81', 'Av. Brasil', '2500',
  'Jardim América', '86020-000', 'Londrina', 'PR', 2, 2, '(43) 3040-4040', 'contato@solnascente.example', 'Ativo', 15000, 2, 2),
 (5, 'CLIENTE', 'PF', 'C3', 'Ana Souza', 'Ana Souza', '123.456.789-09', 'Rua das Acácias', '45',
  'Batel', '80420-000', 'Curitiba', 'PR', 1, 1, '(41) 98888-1111', 'ana.souza@mail.example', 'Ativo', 3000, 2, 2);
INSERT INTO colaborador (cola_id, cola_nome, cola_email2, cola_telefone, cola_tipo, cola_cont_id, cola_comprador, cola_data_aniversario, ys_cola_id)
VALUES (3, 'Carla Primavera', 'carla@primavera.example', '(41) 3030-3031', 'CONTATO', 3, 1, '10/03', 2);
INSERT INTO cliente_x_preposto (cxpr_cont_id, cxpr_cola_id, ys_cola_id) VALUES (3, 2, 2), (4, 2, 2), (5, 2, 2);

INSERT INTO produto_categoria (prca_id, prca_nome, ys_cola_id) VALUES (1, 'Tecidos', 2), (2, 'Calçados', 2);
INSERT INTO tabela_preco (tapr_id, tapr_nome, tapr_cont_id, ys_cola_id) VALUES (1, 'Tabela padrão', 1, 2), (2, 'Tabela padrão', 2, 2);
INSERT INTO condicao_pagamento (copa_id, copa_cont_id, copa_nome, copa_parcelas, copa_intervalo_dias, copa_desconto, copa_pedido_minimo,
  copa_parcela_minima, ys_cola_id) VALUES (1, 1, '30/60/90', 3, 30, 0, 0, 0, 2), (2, 2, 'À vista', 1, 0, 3, 0, 0, 2);
INSERT INTO produto (prod_id, prod_cont_id, prod_codigo, prod_descricao, prod_preco, prod_status, prod_embalagem, prod_unidade, prod_ipi,
  prod_peso, prod_cor, prod_prca_id, prod_tapr_id, prod_estoque, ys_cola_id) VALUES
 (1, 1, 'TC-100', 'Tecido algodão cru 1,60 m', 18.90, 'AT', 1, 'M', 5, 0.2, 'Cru', 1, 1, 500, 2),
 (2, 1, 'TC-200', 'Tecido linho azul 1,40 m', 42.50, 'AT', 1, 'M', 5, 0.25, 'Azul', 1, 1, 120, 2),
 (3, 2, 'CB-10', 'Sapatênis couro marrom', 129.90, 'AT', 6, 'PAR', 0, 0.8, 'Marrom', 2, 2, 60, 2),
 (4, 2, 'CB-20', 'Sandália feminina rasteira', 59.90, 'AT', 12, 'PAR', 0, 0.3, 'Preta', 2, 2, 200, 2);

INSERT INTO pedido_status (pest_id, pest_nome, pest_tipo, pest_ordem, pest_cor, ys_cola_id) VALUES
 (1, 'Em aberto', NULL, 1, '#2196F3', 2), (2, 'Faturado', NULL, 2, '#4CAF50', 2), (3, 'Orçamento enviado', 'orcamento', 1, '#FF9800', 2);
INSERT INTO pedido (pedi_id, pedi_tipo, pedi_orcamento, pedi_rascunho, pedi_bloqueado, pedi_cancelado, pedi_status_envio, pedi_status,
  pedi_pest_id, pedi_cont_id, pedi_forn_id, pedi_cola_id, pedi_data_cadastro, pedi_validade, pedi_condicao, pedi_origem, pedi_obs, ys_cola_id) VALUES
 (1, 'Pedido', 0, 0, 0, 0, 'S', 'Em aberto', 1, 3, 1, 3, '2026-11-20 10:00:00', NULL, '30/60/90', 'APP', 'Entregar pela manhã', 2),
 (2, 'Pedido', 0, 0, 0, 0, 'S', 'Faturado', 2, 4, 2, NULL, '2026-11-25 15:30:00', NULL, 'À vista', 'APP', '', 2),
 (3, 'Orçamento', 1, 0, 0, 0, 'S', 'Orçamento enviado', 3, 5, 2, NULL, '2026-12-01 09:15:00', '2026-12-31 00:00:00', 'À vista', 'APP', '', 2);
INSERT INTO pedido_item (peit_id, peit_pedi_id, peit_prod_id, peit_qtde, peit_preco, peit_preco_real, peit_ipi, peit_embalagem, ys_cola_id) VALUES
 (1, 1, 1, 100, 18.90, 18.90, 5, 1, 2), (2, 1, 2, 40, 42.50, 42.50, 5, 1, 2),
 (3, 2, 3, 12, 129.90, 129.90, 0, 6, 2), (4, 3, 4, 24, 59.90, 59.90, 0, 12, 2);

INSERT INTO agenda_tipo (agti_id, agti_nome, ys_cola_id) VALUES (1, 'Visita', 2), (2, 'Ligação', 2);
INSERT INTO agenda (agen_id, agen_titulo, agen_texto, agen_onde, agen_tipo, agen_status, agen_inicio, agen_termino, agen_dia_todo,
  agen_cont_id, agen_cola_id_org, agen_cola_id_dst, agen_clie_id, agen_agti_id, agen_repete, ys_cola_id) VALUES
 (1, 'Visitar Loja Primavera', 'Apresentar a coleção de verão', 'Rua XV de Novembro, 800', 'Visita', 'Emaberto',
  strftime('%Y-%m-%d 10:00:00', 'now', '+1 day'), strftime('%Y-%m-%d 11:00:00', 'now', '+1 day'), 0, 3, 2, 2, 1, 1, 'Nunca', 2),
 (2, 'Ligar para Sol Nascente', 'Confirmar a entrega do pedido 2', '', 'Ligação', 'Emaberto',
  strftime('%Y-%m-%d 14:00:00', 'now', '+2 day'), strftime('%Y-%m-%d 14:30:00', 'now', '+2 day'), 0, 4, 2, 2, 1, 2, 'Nunca', 2);

-- one showcase with one product, so the showcase pages have a row to act on
INSERT INTO vitrine (vitr_id, vitr_nome_url, vitr_status, vitr_retirar_local, vitr_entrega, ys_cola_id)
VALUES (1, 'demo.vitrine.example', 'Publicada', 1, 1, 2);
INSERT INTO vitrine_produto (vipr_id, vipr_vitr_id, vipr_prod_id, vipr_preco, vipr_descricao, ys_cola_id)
VALUES (1, 1, 3, 129.90, 'Couro legítimo', 2);

-- Menu (DraroVio.UI.Menu): menu_url names a page class with a parameterless constructor, menu_icone a
-- DraroVio.UI.FontAwesome field, and menu_modu_id/menu_acao_id the permission the item needs (the
-- module the page itself checks; 1 = open).
INSERT INTO mobile__menu_grupo (megr_id, megr_nome, megr_ordem) VALUES (1, 'Vendas', 1), (2, 'Cadastros', 2), (3, 'Ferramentas', 3);
INSERT INTO mobile__menu_item (menu_id, menu_megr_id, menu_nome, menu_icone, menu_url, menu_tipo_pagina, menu_modu_id, menu_acao_id,
  menu_status, menu_sistema, menu_ordem) VALUES
 (1, 1, 'Pedidos', 'ShoppingCart', 'IxlaVo.Modulo.Pedidos', 'Content Page', 35, 1, 'AT', 'IxlaVo', 1),
 (2, 1, 'Orçamentos', 'FileInvoiceDollar', 'IxlaVo.Modulo.Orcamentos', 'Content Page', 127, 1, 'AT', 'IxlaVo', 2),
 (3, 1, 'Vitrine', 'Store', 'IxlaVo.Modulo.Vitrine', 'Content Page', 20008, 1, 'AT', 'IxlaVo', 3),
 (4, 1, 'Agenda', 'CalendarAlt', 'IxlaVo.Modulo.TabbedAgenda', 'Tabbed Page', 72, 1, 'AT', 'IxlaVo', 4),
 (5, 1, 'Visitas', 'MapMarkerAlt', 'IxlaVo.Modulo.VisitaCliente', 'Content Page', 30, 1, 'AT', 'IxlaVo', 5),
 (6, 2, 'Clientes', 'Users', 'IxlaVo.Modulo.Clientes', 'Content Page', 26, 1, 'AT', 'IxlaVo', 1),
 (7, 2, 'Contatos', 'AddressBook', 'IxlaVo.Modulo.Contato', 'Content Page', 27, 1, 'AT', 'IxlaVo', 2),
 (8, 2, 'Produtos', 'Box', 'IxlaVo.Modulo.Produtos', 'Content Page', 1009, 1, 'AT', 'IxlaVo', 3),
 (9, 2, 'Categorias', 'Tags', 'IxlaVo.Modulo.Categorias', 'Content Page', 1009, 1, 'AT', 'IxlaVo', 4),
 (10, 2, 'Vendedores', 'UserTie', 'IxlaVo.Modulo.Vendedores', 'Content Page', 29, 1, 'AT', 'IxlaVo', 5),
 (11, 3, 'SV.Drive', 'Cloud', 'IxlaVo.Modulo.SvDrive', 'Content Page', 124, 1, 'AT', 'IxlaVo', 1),
 (12, 3, 'Relatórios', 'ChartBar', 'IxlaVo.Modulo.Relatorios', 'Content Page', 40, 1, 'AT', 'IxlaVo', 2),
 (13, 3, 'Financeiro', 'Wallet', 'IxlaVo.Modulo.Financeiro', 'Content Page', 50, 1, 'AT', 'IxlaVo', 3),
 (14, 3, 'NF-e', 'FileInvoice', 'IxlaVo.Modulo.NFe', 'Content Page', 51, 1, 'AT', 'IxlaVo', 4),
 (15, 3, 'Catálogo', 'Images', 'IxlaVo.Modulo.Catalogo', 'Content Page', 52, 1, 'AT', 'IxlaVo', 5),
 (16, 3, 'Configurações', 'Cog', 'IxlaVo.Modulo.Configuracao', 'Content Page', 1, 1, 'AT', 'IxlaVo', 6);

-- Grids (DraroVio.UI.GridPage): the page wraps grad_sql_consulta and fills "{0}" with the user's visibility
-- clause ("AND <grad_tabela>.ys_cola_id IN (...)" after a WHERE) or nothing; every grco_campo must be a
-- column of the result, plus the columns the page reads from a tapped row. Grids opened by a field
-- picker (31, 84) or with no page query of their own (88) bind no parameters; Clientes (77) keeps the
-- join text its page rewrites. A grad_form_page_url shows the New button (SvDrive handles it itself).
-- Deletes are soft (excluido=1).
INSERT INTO mobile__grade (grad_id, grad_titulo, grad_sql_consulta, grad_tabela, grad_chave_primaria, grad_modu_id, grad_form_page_url,
  grad_genero, grad_entidade_nome, grad_entidade_nome_plural, grad_sql_exclusao, grad_ordem_padrao) VALUES
 (18, 'SV.Drive', 'SELECT anex_id, anex_nome, anex_caminho, IFNULL(anex_caminho2, anex_caminho) AS anex_caminho2,
    IFNULL(anex_modu_id, 124) AS anex_modu_id, (IFNULL(anex_tamanho, 0) || '' KB'') AS anex_tamanho
  FROM anexo WHERE anexo.excluido=0 {0} ORDER BY anex_id DESC',
  'anexo', 'anex_id', 124, 'IxlaVo.Modulo.SvDrive', 'Masculino', 'Arquivo', 'Arquivos', 'UPDATE anexo SET excluido=1 WHERE anex_id=@id', ''),
 (31, 'Clientes', 'SELECT cont_tipo, cont_id,
    (CASE WHEN (SELECT clie_ident_clie_nome FROM public.cliente) = 0 THEN cont_nome_fantasia ELSE cont_razao_social END) AS cont_nome_mostrar,
    (''CNPJ/CPF: '' || (CASE WHEN cont_cnpj_cpf IS NULL THEN ''Sem CNPJ/CPF'' ELSE cont_cnpj_cpf END)) AS cont_cnpj_cpf,
    (CASE WHEN cida_nome IS NULL THEN '''' ELSE ''Cidade-UF: '' || cida_nome || ''-'' || esta_sigla END) AS cont_cidade
  FROM conta
  LEFT JOIN nordelio.cep_cidade ON (cida_id = cont_cida_id)
  LEFT JOIN nordelio.cep_estado ON (esta_id = cida_esta_id)
  WHERE cont_tipo=''CLIENTE'' AND conta.excluido=0 {0} ORDER BY cont_nome_mostrar',
  'conta', 'cont_id', 26, NULL, 'Masculino', 'Cliente', 'Clientes', 'UPDATE conta SET excluido=1 WHERE cont_id=@id', 'cont_nome_mostrar ASC'),
 (32, 'Cidades', 'SELECT cida_id, cida_nome, esta_sigla FROM nordelio.cep_cidade
  INNER JOIN nordelio.cep_estado ON (esta_id = cida_esta_id) ORDER BY cida_nome',
  'nordelio.cep_cidade', 'cida_id', 26, NULL, 'Feminino', 'Cidade', 'Cidades', '', 'cida_nome ASC'),
 (33, 'Regiões', 'SELECT zona_id, zona_nome FROM zona WHERE zona.excluido=0 {0} ORDER BY zona_nome',
  'zona', 'zona_id', 26, NULL, 'Feminino', 'Região', 'Regiões', '', 'zona_nome ASC'),
 (77, 'Clientes', 'SELECT cont_id, cont_pessoa, cont_codigo, cont_nome_fantasia, cont_razao_social, cont_cnpj_cpf, cont_telefone,
    (CASE WHEN clie_ident_clie_nome = 0 THEN cont_nome_fantasia ELSE cont_razao_social END) AS cont_nome_mostrar,
    (IFNULL(cont_cidade, '''') || (CASE WHEN cont_uf IS NULL THEN '''' ELSE ''-'' || cont_uf END)) AS cont_cidade_uf
  FROM conta
  LEFT JOIN zona ON (zona_id = cont_zona_id)
  LEFT JOIN public.cliente ON (clie_id = @clie_id)
  WHERE cont_tipo=''CLIENTE'' AND conta.excluido=0 {0} ORDER BY cont_nome_mostrar',
  'conta', 'cont_id', 26, 'IxlaVo.Modulo.ClienteForm', 'Masculino', 'Cliente', 'Clientes', 'UPDATE conta SET excluido=1 WHERE cont_id=@id', 'cont_nome_mostrar ASC'),
 (78, 'Produtos', 'SELECT prod_id, prod_codigo, prod_descricao, REPLACE(printf(''%.''||f.cont_casas_decimais||''f'',prod_preco),''.'', '','') AS prod_preco,
    IFNULL(prod_preco, 0) AS prod_preco_ordenacao, (''R$ '' || REPLACE(printf(''%.''||f.cont_casas_decimais||''f'',prod_preco),''.'', '','')) AS prod_preco2,
    f.cont_nome_fantasia, prca_id, prca_nome, prod_status, (CASE WHEN prca_nome IS NULL THEN ''Sem Categoria'' ELSE prca_nome END) AS prod_estoque,
    (SELECT GROUP_CONCAT(prfo_url, '','') FROM produto_foto WHERE prfo_prod_id = prod_id AND produto_foto.excluido = 0) AS prfo_url
  FROM produto
  INNER JOIN conta AS f ON (f.cont_id = prod_cont_id)
  LEFT JOIN produto_categoria ON (prca_id = prod_prca_id AND produto_categoria.excluido = 0)
  WHERE produto.excluido=0 AND f.excluido=0 AND prod_status=''AT'' {0} ORDER BY prod_descricao',
  'produto', 'prod_id', 1009, 'IxlaVo.Modulo.ProdutoForm', 'Masculino', 'Produto', 'Produtos', 'UPDATE produto SET excluido=1 WHERE prod_id=@id', 'prod_descricao ASC'),
 (79, 'Pedidos', 'SELECT pedi_id, IFNULL(pedi_bloqueado, 0) AS pedi_bloqueado, IFNULL(pedi_cancelado, 0) AS pedi_cancelado, pedi_vitr_id, pedi_vice_id,
    cont_id, cont_pessoa, IFNULL(cont_nome_fantasia, ''(sem cliente)'') AS cont_nome_fantasia, pedi_data_cadastro, pest_nome,
    IFNULL((SELECT SUM(ROUND(peit_qtde * (CASE WHEN (SELECT clie_st_com_ipi FROM public.cliente) = 1
      THEN (peit_preco + peit_preco * IFNULL(peit_ipi, 0) / 100.0) * (1 + IFNULL(peit_st, 0) / 100.0)
      ELSE peit_preco + peit_preco * IFNULL(peit_ipi, 0) / 100.0 + peit_preco * IFNULL(peit_st, 0) / 100.0 END), 2))
      FROM pedido_item WHERE peit_pedi_id = pedi_id AND pedido_item.excluido = 0), 0) + IFNULL(pedi_acrescimo, 0) - IFNULL(pedi_desconto, 0) AS pedi_valor
  FROM pedido
  LEFT JOIN conta ON (cont_id = pedi_cont_id)
  LEFT JOIN pedido_status ON (pest_id = pedi_pest_id)
  WHERE pedido.excluido=0 AND IFNULL(pedi_tipo, ''Pedido'')=''Pedido'' {0} ORDER BY pedi_data_cadastro DESC, pedi_id DESC',
  'pedido', 'pedi_id', 35, NULL, 'Masculino', 'Pedido', 'Pedidos', 'UPDATE pedido SET excluido=1 WHERE pedi_id=@id', ''),
 (82, 'Orçamentos', 'SELECT pedi_id, IFNULL(pedi_bloqueado, 0) AS pedi_bloqueado, IFNULL(pedi_cancelado, 0) AS pedi_cancelado, pedi_vitr_id, pedi_vice_id,
    pedi_validade, cont_id, cont_pessoa, IFNULL(cont_nome_fantasia, ''(sem cliente)'') AS cont_nome_fantasia, pedi_data_cadastro, pest_nome,
    IFNULL((SELECT SUM(ROUND(peit_qtde * (CASE WHEN (SELECT clie_st_com_ipi FROM public.cliente) = 1
      THEN (peit_preco + peit_preco * IFNULL(peit_ipi, 0) / 100.0) * (1 + IFNULL(peit_st, 0) / 100.0)
      ELSE peit_preco + peit_preco * IFNULL(peit_ipi, 0) / 100.0 + peit_preco * IFNULL(peit_st, 0) / 100.0 END), 2))
      FROM pedido_item WHERE peit_pedi_id = pedi_id AND pedido_item.excluido = 0), 0) + IFNULL(pedi_acrescimo, 0) - IFNULL(pedi_desconto, 0) AS pedi_valor
  FROM pedido
  LEFT JOIN conta ON (cont_id = pedi_cont_id)
  LEFT JOIN pedido_status ON (pest_id = pedi_pest_id)
  WHERE pedido.excluido=0 AND pedi_tipo=''Orçamento'' {0} ORDER BY pedi_data_cadastro DESC, pedi_id DESC',
  'pedido', 'pedi_id', 127, NULL, 'Masculino', 'Orçamento', 'Orçamentos', 'UPDATE pedido SET excluido=1 WHERE pedi_id=@id', ''),
 (84, 'Contatos', 'SELECT cola_id, cola_nome, cola_email2, cont_nome_fantasia
  FROM colaborador
  LEFT JOIN conta ON (cont_id = cola_cont_id)
  WHERE cola_tipo=''CONTATO'' AND colaborador.excluido=0 {0} ORDER BY cola_nome',
  'colaborador', 'cola_id', 27, 'IxlaVo.Modulo.ContatoForm', 'Masculino', 'Contato', 'Contatos', 'UPDATE colaborador SET excluido=1 WHERE cola_id=@id', 'cola_nome ASC'),
 (85, 'Categorias', 'SELECT prca_id, prca_nome FROM produto_categoria WHERE produto_categoria.excluido=0 {0} ORDER BY prca_nome',
  'produto_categoria', 'prca_id', 1009, 'IxlaVo.Modulo.CategoriasForm', 'Feminino', 'Categoria', 'Categorias',
  'UPDATE produto_categoria SET excluido=1 WHERE prca_id=@id', 'prca_nome ASC'),
 (86, 'Vitrines', 'SELECT vitr_id, vitr_nome_url, (''https://'' || vitr_nome_url) AS vitr_nome_url2, vitr_status
  FROM vitrine WHERE vitrine.excluido=0 {0} ORDER BY vitr_nome_url',
  'vitrine', 'vitr_id', 20008, NULL, 'Feminino', 'Vitrine', 'Vitrines', 'UPDATE vitrine SET excluido=1 WHERE vitr_id=@id', 'vitr_nome_url ASC'),
 (87, 'Produtos da Vitrine', 'SELECT vipr_id, vipr_prod_id, vipr_vitr_id, vipr_preco, prod_descricao, IFNULL(vipr_descricao, '''') AS prod_detalhes1,
    (SELECT GROUP_CONCAT(prfo_url, '','') FROM produto_foto WHERE prfo_prod_id = prod_id AND produto_foto.excluido = 0) AS prfo_url
  FROM vitrine_produto
  LEFT JOIN produto ON (prod_id = vipr_prod_id)
  WHERE vitrine_produto.excluido=0 AND produto.excluido=0 {0} ORDER BY prod_descricao',
  'vitrine_produto', 'vipr_id', 20008, NULL, 'Masculino', 'Produto', 'Produtos', 'UPDATE vitrine_produto SET excluido=1 WHERE vipr_id=@id', 'prod_descricao ASC'),
 (88, 'Produtos', 'SELECT prod_id, prod_codigo, prod_descricao, IFNULL(prod_preco, 0) AS prod_preco, prod_status,
    (SELECT GROUP_CONCAT(prfo_url, '','') FROM produto_foto WHERE prfo_prod_id = prod_id AND produto_foto.excluido = 0) AS prfo_url
  FROM produto
  INNER JOIN conta ON (cont_id = prod_cont_id)
  WHERE produto.excluido=0 AND conta.excluido=0 AND prod_status=''AT'' {0} ORDER BY prod_descricao',
  'produto', 'prod_id', 35, NULL, 'Masculino', 'Produto', 'Produtos', '', 'prod_descricao ASC'),
 (89, 'Vendedores', 'SELECT cola_id, cola_nome, cola_email, cola_telefone FROM colaborador
  WHERE cola_tipo<>''CONTATO'' AND colaborador.excluido=0 {0} ORDER BY cola_nome',
  'colaborador', 'cola_id', 29, NULL, 'Masculino', 'Vendedor', 'Vendedores', '', 'cola_nome ASC'),
 (90, 'Visitas', 'SELECT visi_id, IFNULL(cont_nome_fantasia, '''') AS cont_nome_fantasia, vich_data,
    IFNULL(visi_motivo_nao_venda, '''') AS visi_motivo_nao_venda
  FROM visita
  LEFT JOIN conta ON (cont_id = visi_cont_id)
  LEFT JOIN visita_check ON (vich_id = visi_vich_id_in)
  WHERE visita.excluido=0 {0} ORDER BY vich_data DESC',
  'visita', 'visi_id', 30, NULL, 'Feminino', 'Visita', 'Visitas', '', '');
-- grco_modo is <display mode>.<slot>; each grid carries the mode its page shows (Produtos: Grid = plain,
-- VendaNova: Galeria = photo, VitrineProdutos: CardFlow = side by side). Only text columns are sortable.
INSERT INTO mobile__grade_coluna (grco_id, grco_grad_id, grco_campo, grco_rotulo, grco_modo, grco_ordem, grco_formato, grco_removivel,
  grco_buscavel, grco_ordenavel) VALUES
 (1801, 18, 'anex_nome', 'Arquivo', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (1802, 18, 'anex_tamanho', 'Tamanho', 'ColunaSimples.Coluna2', 2, NULL, 1, 0, 0),
 (3101, 31, 'cont_nome_mostrar', 'Cliente', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (3102, 31, 'cont_cnpj_cpf', 'CNPJ/CPF', 'ColunaSimples.Coluna2', 2, NULL, 1, 1, 0),
 (3103, 31, 'cont_cidade', 'Cidade', 'ColunaSimples.Coluna3', 3, NULL, 1, 1, 0),
 (3201, 32, 'cida_nome', 'Cidade', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (3202, 32, 'esta_sigla', 'UF', 'ColunaSimples.Coluna2', 2, NULL, 1, 1, 0),
 (3301, 33, 'zona_nome', 'Região', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (7701, 77, 'cont_nome_mostrar', 'Cliente', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (7702, 77, 'cont_cnpj_cpf', 'CNPJ/CPF', 'ColunaSimples.Coluna2', 2, NULL, 1, 1, 0),
 (7703, 77, 'cont_cidade_uf', 'Cidade', 'ColunaSimples.Coluna3', 3, NULL, 1, 1, 1),
 (7704, 77, 'cont_telefone', 'Telefone', 'ColunaSimples.Coluna4', 4, NULL, 1, 0, 0),
 (7801, 78, 'prod_descricao', 'Descrição', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (7802, 78, 'prod_codigo', 'Código', 'ColunaSimples.Coluna2', 2, NULL, 1, 1, 1),
 (7803, 78, 'prod_preco2', 'Preço', 'ColunaSimples.Coluna3', 3, NULL, 1, 0, 0),
 (7804, 78, 'cont_nome_fantasia', 'Indústria', 'ColunaSimples.Coluna4', 4, NULL, 1, 1, 1),
 (7805, 78, 'prod_estoque', 'Categoria', 'ColunaSimples.Coluna5', 5, NULL, 1, 1, 1),
 (7901, 79, 'cont_nome_fantasia', 'Cliente', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (7902, 79, 'pedi_id', 'Número', 'ColunaSimples.Coluna2', 2, 'Pedido nº {0}', 1, 1, 0),
 (7903, 79, 'pedi_data_cadastro', 'Emissão', 'ColunaSimples.Coluna3', 3, '{0:dd/MM/yyyy}', 1, 0, 0),
 (7904, 79, 'pedi_valor', 'Valor', 'ColunaSimples.Coluna4', 4, '{0:C}', 1, 0, 0),
 (7905, 79, 'pest_nome', 'Situação', 'ColunaSimples.Coluna5', 5, NULL, 1, 1, 1),
 (8201, 82, 'cont_nome_fantasia', 'Cliente', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (8202, 82, 'pedi_id', 'Número', 'ColunaSimples.Coluna2', 2, 'Orçamento nº {0}', 1, 1, 0),
 (8203, 82, 'pedi_data_cadastro', 'Emissão', 'ColunaSimples.Coluna3', 3, '{0:dd/MM/yyyy}', 1, 0, 0),
 (8204, 82, 'pedi_valor', 'Valor', 'ColunaSimples.Coluna4', 4, '{0:C}', 1, 0, 0),
 (8205, 82, 'pest_nome', 'Situação', 'ColunaSimples.Coluna5', 5, NULL, 1, 1, 1),
 (8401, 84, 'cola_nome', 'Nome', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (8402, 84, 'cont_nome_fantasia', 'Cliente', 'ColunaSimples.Coluna2', 2, NULL, 1, 1, 1),
 (8403, 84, 'cola_email2', 'E-mail', 'ColunaSimples.Coluna3', 3, NULL, 1, 1, 0),
 (8501, 85, 'prca_nome', 'Categoria', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (8601, 86, 'vitr_nome_url', 'Endereço', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (8602, 86, 'vitr_status', 'Situação', 'ColunaSimples.Coluna2', 2, NULL, 1, 1, 0),
 (8701, 87, 'prod_descricao', 'Produto', 'ColunaLadoALado.Coluna1', 1, NULL, 0, 1, 1),
 (8702, 87, 'vipr_preco', 'Preço', 'ColunaLadoALado.Coluna2', 2, '{0:C}', 1, 0, 0),
 (8703, 87, 'prod_detalhes1', 'Detalhes', 'ColunaLadoALado.Coluna3', 3, NULL, 1, 1, 0),
 (8704, 87, 'prfo_url', 'Foto', 'ColunaLadoALado.ColunaImagem', 4, NULL, 0, 0, 0),
 (8801, 88, 'prod_descricao', 'Produto', 'ColunaFoto.Coluna1', 1, NULL, 0, 1, 1),
 (8802, 88, 'prod_preco', 'Preço', 'ColunaFoto.Coluna2', 2, '{0:C}', 1, 0, 0),
 (8803, 88, 'prod_codigo', 'Código', 'ColunaFoto.Coluna3', 3, NULL, 1, 1, 1),
 (8804, 88, 'prfo_url', 'Foto', 'ColunaFoto.ColunaImagem', 4, NULL, 0, 0, 0),
 (8901, 89, 'cola_nome', 'Nome', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (8902, 89, 'cola_email', 'E-mail', 'ColunaSimples.Coluna2', 2, NULL, 1, 1, 0),
 (8903, 89, 'cola_telefone', 'Telefone', 'ColunaSimples.Coluna3', 3, NULL, 1, 0, 0),
 (9001, 90, 'cont_nome_fantasia', 'Cliente', 'ColunaSimples.Coluna1', 1, NULL, 0, 1, 1),
 (9002, 90, 'vich_data', 'Data', 'ColunaSimples.Coluna2', 2, '{0:dd/MM/yyyy HH:mm}', 1, 0, 0),
 (9003, 90, 'visi_motivo_nao_venda', 'Motivo de não venda', 'ColunaSimples.Coluna3', 3, NULL, 1, 1, 0);

-- Forms (DraroVio.UI.FormPage): one row per form id the pages pass (12 ClienteForm, 6 ClientePfForm and
-- 5 ClientePjForm (the customer picker's Pessoa Física/Jurídica), 13 ProdutoForm,
-- 14 AgendaForm, 15 ContatoForm, 16 CategoriasForm, 17 PedidoForm, 86 VitrineForm), their groups, and
-- their fields; foca_tipo names the field class, foca_campo_db the column of form_tabela it edits
-- (NULL for fields that hold none). Field ids the pages look up by id are kept (AgendaForm 700xx,
-- ProdutoForm 70019 and 70053, the region of ClientePfForm 119 and ClientePjForm 116). Pickers (CampoEscolha)
-- name the grid they open (32 cities, 33 regions). Forms 6 and 5 hold no cont_pessoa, cont_cidade or cont_uf
-- (their pages write those), and 6 no cont_razao_social (it copies the name).
INSERT INTO mobile__form (form_id, form_titulo, form_tabela, form_chave_primaria, form_modu_id) VALUES
 (12, 'Cliente', 'conta', 'cont_id', 26), (6, 'Cliente Pessoa Física', 'conta', 'cont_id', 26),
 (5, 'Cliente Pessoa Jurídica', 'conta', 'cont_id', 26), (13, 'Produto', 'produto', 'prod_id', 1009), (14, 'Compromisso', 'agenda', 'agen_id', 72),
 (15, 'Contato', 'colaborador', 'cola_id', 27), (16, 'Categoria', 'produto_categoria', 'prca_id', 1009),
 (17, 'Venda', 'pedido', 'pedi_id', 35), (86, 'Vitrine', 'vitrine', 'vitr_id', 20008);
INSERT INTO mobile__form_grupo (fogr_id, fogr_form_id, fogr_nome, fogr_ordem) VALUES
 (121, 12, 'Dados do cliente', 1), (122, 12, 'Contato', 2),
 (61, 6, 'Dados do cliente', 1), (62, 6, 'Endereço', 2), (51, 5, 'Dados da empresa', 1), (52, 5, 'Endereço', 2),
 (131, 13, 'Produto', 1), (132, 13, 'Fotos', 2), (133, 13, 'Vitrine', 3),
 (141, 14, 'Compromisso', 1), (142, 14, 'Repetição', 2),
 (151, 15, 'Contato', 1), (161, 16, 'Categoria', 1), (171, 17, 'Venda', 1),
 (861, 86, 'Vitrine', 1), (862, 86, 'Formas de entrega', 2);
INSERT INTO mobile__form_campo (foca_id, foca_form_id, foca_fogr_id, foca_rotulo, foca_tipo, foca_campo_db, foca_obrigatorio, foca_ordem,
  foca_removivel, foca_dica, foca_expressao_regular, foca_data_source) VALUES
 (1201, 12, 121, 'Tipo de pessoa', 'CampoComboBox', 'cont_pessoa', 1, 1, 0, NULL, NULL, 'Pessoa Física|PF;Pessoa Jurídica|PJ'),
 (1202, 12, 121, 'Código', 'CampoTextoSimples', 'cont_codigo', 0, 2, 1, NULL, NULL, NULL),
 (1203, 12, 121, 'Nome Fantasia', 'CampoTextoSimples', 'cont_nome_fantasia', 1, 3, 0, NULL, NULL, NULL),
 (1204, 12, 121, 'Razão Social', 'CampoTextoSimples', 'cont_razao_social', 0, 4, 1, NULL, NULL, NULL),
 (1205, 12, 121, 'CNPJ/CPF', 'CampoCnpjCpf', 'cont_cnpj_cpf', 0, 5, 1, NULL, NULL, NULL),
 (1206, 12, 122, 'E-mail', 'CampoEmail', 'cont_email', 0, 1, 1, NULL, NULL, NULL),
 (1207, 12, 122, 'Telefone', 'CampoTelefone', 'cont_telefone', 0, 2, 1, NULL, NULL, NULL),
 (1208, 12, 122, 'Cidade', 'CampoTextoSimples', 'cont_cidade', 0, 3, 1, NULL, NULL, NULL),
 (1209, 12, 122, 'UF', 'CampoTextoSimples', 'cont_uf', 0, 4, 1, 'Sigla do estado, ex.: PR', '^[A-Za-z]{2}$', NULL),
 (601, 6, 61, 'Código', 'CampoTextoSimples', 'cont_codigo', 0, 1, 1, NULL, NULL, NULL),
 (602, 6, 61, 'Nome', 'CampoTextoSimples', 'cont_nome_fantasia', 1, 2, 0, NULL, NULL, NULL),
 (603, 6, 61, 'CPF', 'CampoCnpjCpf', 'cont_cnpj_cpf', 0, 3, 0, NULL, NULL, NULL),
 (604, 6, 61, 'E-mail', 'CampoEmail', 'cont_email', 0, 4, 0, NULL, NULL, NULL),
 (605, 6, 61, 'Telefone', 'CampoTelefone', 'cont_telefone', 0, 5, 0, NULL, NULL, NULL),
 (606, 6, 61, 'Situação', 'CampoComboBox', 'cont_status', 1, 6, 0, NULL, NULL, 'Ativo|Ativo;Inativo|Inativo'),
 (607, 6, 62, 'CEP', 'CampoCep', 'cont_cep', 0, 1, 1, NULL, NULL, NULL),
 (608, 6, 62, 'Endereço', 'CampoTextoSimples', 'cont_endereco', 0, 2, 1, NULL, NULL, NULL),
 (609, 6, 62, 'Número', 'CampoTextoSimples', 'cont_numero', 0, 3, 1, NULL, NULL, NULL),
 (610, 6, 62, 'Bairro', 'CampoTextoSimples', 'cont_bairro', 0, 4, 1, NULL, NULL, NULL),
 (611, 6, 62, 'Cidade', 'CampoEscolha', 'cont_cida_id', 0, 5, 0, NULL, NULL, '{"campoValor":"cida_id","campoDisplay":"cida_nome","gridId":32}'),
 (119, 6, 62, 'Região', 'CampoEscolha', 'cont_zona_id', 0, 6, 1, NULL, NULL, '{"campoValor":"zona_id","campoDisplay":"zona_nome","gridId":33}'),
 (501, 5, 51, 'Código', 'CampoTextoSimples', 'cont_codigo', 0, 1, 1, NULL, NULL, NULL),
 (502, 5, 51, 'Nome Fantasia', 'CampoTextoSimples', 'cont_nome_fantasia', 1, 2, 0, NULL, NULL, NULL),
 (503, 5, 51, 'Razão Social', 'CampoTextoSimples', 'cont_razao_social', 0, 3, 1, NULL, NULL, NULL),
 (504, 5, 51, 'CNPJ', 'CampoCnpjCpf', 'cont_cnpj_cpf', 0, 4, 0, NULL, NULL, NULL),
 (505, 5, 51, 'E-mail', 'CampoEmail', 'cont_email', 0, 5, 1, NULL, NULL, NULL),
 (506, 5, 51, 'Telefone', 'CampoTelefone', 'cont_telefone', 0, 6, 1, NULL, NULL, NULL),
 (507, 5, 51, 'Situação', 'CampoComboBox', 'cont_status', 1, 7, 0, NULL, NULL, 'Ativo|Ativo;Inativo|Inativo'),
 (508, 5, 52, 'CEP', 'CampoCep', 'cont_cep', 0, 1, 1, NULL, NULL, NULL),
 (509, 5, 52, 'Endereço', 'CampoTextoSimples', 'cont_endereco', 0, 2, 1, NULL, NULL, NULL),
 (510, 5, 52, 'Número', 'CampoTextoSimples', 'cont_numero', 0, 3, 1, NULL, NULL, NULL),
 (511, 5, 52, 'Bairro', 'CampoTextoSimples', 'cont_bairro', 0, 4, 1, NULL, NULL, NULL),
 (512, 5, 52, 'Cidade', 'CampoEscolha', 'cont_cida_id', 0, 5, 0, NULL, NULL, '{"campoValor":"cida_id","campoDisplay":"cida_nome","gridId":32}'),
 (116, 5, 52, 'Região', 'CampoEscolha', 'cont_zona_id', 0, 6, 1, NULL, NULL, '{"campoValor":"zona_id","campoDisplay":"zona_nome","gridId":33}'),
 (1301, 13, 131, 'Código', 'CampoTextoSimples', 'prod_codigo', 0, 1, 1, 'Em branco, o código é gerado ao salvar', NULL, NULL),
 (1302, 13, 131, 'Descrição', 'CampoTextoSimples', 'prod_descricao', 1, 2, 0, NULL, NULL, NULL),
 (1303, 13, 131, 'Preço', 'CampoMoeda', 'prod_preco', 1, 3, 0, NULL, NULL, NULL),
 (1304, 13, 131, 'Situação', 'CampoComboBox', 'prod_status', 1, 4, 0, NULL, NULL, 'Ativo|AT;Inativo|IN'),
 (1305, 13, 131, 'Detalhes', 'CampoTextoMultilinha', 'prod_detalhes', 0, 5, 1, NULL, NULL, NULL),
 (1306, 13, 131, 'Cores', 'CampoTextoSimples', 'prod_cor', 0, 6, 1, 'Separe as cores por vírgula', NULL, NULL),
 (1307, 13, 131, 'Peso bruto (kg)', 'CampoTextoSimples', 'prod_peso', 0, 7, 1, NULL, '^[0-9]+([.,][0-9]+)?$', NULL),
 (1308, 13, 131, 'Peso líquido (kg)', 'CampoTextoSimples', 'prod_peso_liquido', 0, 8, 1, NULL, '^[0-9]+([.,][0-9]+)?$', NULL),
 (70019, 13, 132, 'Fotos', 'CampoImagemAzure', NULL, 0, 1, 1, NULL, NULL,
  '{"tabelaReferenciada":"produto_foto","campoId":"prfo_id","campoReferenciado":"prfo_prod_id","campoUrl":"prfo_url","campoUrlThumbnail":"prfo_url_thumb","campoNomeArquivo":"prfo_nome","campoNomeArquivoOriginal":"prfo_nome_original","campoTamanhoArquivo":"prfo_tamanho","orderBy":"prfo_ordem","qtdeMaxima":5,"larguraMaxima":800,"alturaMaxima":800,"criarThumbnail":false,"azureConnectionString":"UseDevelopmentStorage=true","azureContainer":"arquivo","anexar":true,"campoAnexo":"anex_prfo_id","anexoOrigem":"Mobile","anexoModuloId":54}'),
 (70053, 13, 133, 'Vitrine', 'CampoVazio', NULL, 0, 1, 0, NULL, NULL, NULL),
 (70036, 14, 141, 'Título', 'CampoTextoSimples', 'agen_titulo', 1, 1, 0, NULL, NULL, NULL),
 (70035, 14, 141, 'Tipo', 'CampoComboBox', 'agen_agti_id', 1, 2, 0, NULL, NULL,
  'SQL=SELECT agti_id, agti_nome FROM agenda_tipo WHERE excluido=0 ORDER BY agti_id'),
 (70038, 14, 141, 'Início', 'CampoDataHora', 'agen_inicio', 1, 3, 0, NULL, NULL, NULL),
 (70039, 14, 141, 'Término', 'CampoDataHora', 'agen_termino', 1, 4, 0, NULL, NULL, NULL),
 (70033, 14, 141, 'Cliente', 'CampoEscolha', 'agen_cont_id', 0, 5, 1, NULL, NULL, '{"campoValor":"cont_id","campoDisplay":"cont_nome_mostrar","gridId":31}'),
 (70034, 14, 141, 'Contato', 'CampoEscolha', 'agen_cola_id', 0, 6, 1, NULL, NULL, '{"campoValor":"cola_id","campoDisplay":"cola_nome","gridId":84}'),
 (70032, 14, 141, 'Descrição', 'CampoTextoMultilinha', 'agen_texto', 0, 7, 1, NULL, NULL, NULL),
 (70041, 14, 141, 'Situação', 'CampoComboBox', 'agen_status', 1, 8, 0, NULL, NULL, 'Em aberto|Emaberto;Concluído|Concluído;Cancelado|Cancelado;Pendente|Pendente;Atrasado|Atrasado'),
 (70040, 14, 142, 'Repetir', 'CampoComboBox', 'agen_repete', 1, 1, 0, NULL, NULL,
  'Nunca|Nunca;Diariamente|Diariamente;Semanalmente|Semanalmente;A cada 2 semanas|Bisemanalmente;A cada 3 semanas|Trisemanalmente;A cada 4 semanas|Quadrasemanalmente;Quinzenalmente|Quinzenalmente;Mensalmente|Mensalmente;Anualmente|Anualmente'),
 (70037, 14, 142, 'Quantidade de vezes', 'CampoNumero', 'agen_repete_qtde', 0, 2, 0, NULL, NULL, NULL),
 (70056, 14, 142, 'Repetir no mesmo dia da semana', 'CampoCheckBox', NULL, 0, 3, 0, NULL, NULL, NULL),
 (1501, 15, 151, 'Nome', 'CampoTextoSimples', 'cola_nome', 1, 1, 0, NULL, NULL, NULL),
 (1502, 15, 151, 'Cliente', 'CampoEscolha', 'cola_cont_id', 0, 2, 1, NULL, NULL, '{"campoValor":"cont_id","campoDisplay":"cont_nome_mostrar","gridId":31}'),
 (1503, 15, 151, 'E-mail', 'CampoEmail', 'cola_email2', 0, 3, 1, NULL, NULL, NULL),
 (1504, 15, 151, 'Telefone', 'CampoTelefone', 'cola_telefone', 0, 4, 1, NULL, NULL, NULL),
 (1505, 15, 151, 'Aniversário', 'CampoTextoSimples', 'cola_data_aniversario', 0, 5, 1, 'Dia e mês (dd/mm)', '^[0-3][0-9]/[01][0-9]$', NULL),
 (1601, 16, 161, 'Nome', 'CampoTextoSimples', 'prca_nome', 1, 1, 0, NULL, NULL, NULL),
 (1701, 17, 171, 'Cliente', 'CampoEscolha', 'pedi_cont_id', 1, 1, 0, NULL, NULL, '{"campoValor":"cont_id","campoDisplay":"cont_nome_mostrar","gridId":31}'),
 (1702, 17, 171, 'Comprador', 'CampoEscolha', 'pedi_cola_id', 0, 2, 1, NULL, NULL, '{"campoValor":"cola_id","campoDisplay":"cola_nome","gridId":84}'),
 (1703, 17, 171, 'Tipo', 'CampoComboBox', 'pedi_tipo', 1, 3, 0, NULL, NULL, 'Pedido|Pedido;Orçamento|Orçamento'),
 (1704, 17, 171, 'Situação', 'CampoComboBox', 'pedi_pest_id', 0, 4, 1, NULL, NULL,
  'SQL=SELECT pest_id, pest_nome FROM pedido_status WHERE excluido=0 ORDER BY pest_ordem'),
 (1705, 17, 171, 'Data de emissão', 'CampoData', 'pedi_data_cadastro', 1, 5, 0, NULL, NULL, NULL),
 (1706, 17, 171, 'Observações', 'CampoTextoMultilinha', 'pedi_obs', 0, 6, 1, NULL, NULL, NULL),
 (8601, 86, 861, 'Endereço da vitrine', 'CampoTextoSimples', 'vitr_nome_url', 1, 1, 0, NULL, NULL, NULL),
 (8602, 86, 861, 'Situação', 'CampoComboBox', 'vitr_status', 1, 2, 0, NULL, NULL, 'Publicada|Publicada;Não publicada|Rascunho'),
 (8603, 86, 862, 'Retirar no local', 'CampoToggle', 'vitr_retirar_local', 0, 1, 1, NULL, NULL, NULL),
 (8604, 86, 862, 'Entrega', 'CampoToggle', 'vitr_entrega', 0, 2, 1, NULL, NULL, NULL),
 (8605, 86, 862, 'Servir na mesa', 'CampoToggle', 'vitr_servir_mesa', 0, 3, 1, NULL, NULL, NULL),
 (8606, 86, 862, 'Combinar com o vendedor', 'CampoToggle', 'vitr_combinar_entrega', 0, 4, 1, NULL, NULL, NULL),
 (8607, 86, 862, 'Experimentar na loja', 'CampoToggle', 'vitr_experimentar_loja', 0, 5, 1, NULL, NULL, NULL),
 (8608, 86, 862, 'Fashion delivery', 'CampoToggle', 'vitr_fashion_delivery', 0, 6, 1, NULL, NULL, NULL);

-- Reports (DraroVio.Relatorio.Relatorio): 2 Aniversariante (rows whose data_aniversario_ano is a date),
-- 3 MinhasVendas and 4 VendasRegiao (their pages put the user and tenant ids in for @ys_cola_id/@clie_id).
INSERT INTO mobile__relatorio (rela_id, rela_titulo, rela_sql, rela_modu_id) VALUES
 (2, 'Aniversariantes', 'SELECT cola_id, cola_nome, IFNULL(cont_nome_fantasia, '''') AS cont_nome_fantasia, cola_data_aniversario,
    (strftime(''%Y'', ''now'') || ''-'' || substr(cola_data_aniversario, 4, 2) || ''-'' || substr(cola_data_aniversario, 1, 2)) AS data_aniversario_ano
  FROM colaborador
  LEFT JOIN conta ON (cont_id = cola_cont_id)
  WHERE colaborador.excluido=0 AND cola_tipo=''CONTATO'' AND IFNULL(cola_data_aniversario, '''')<>''''
  ORDER BY substr(cola_data_aniversario, 4, 2), substr(cola_data_aniversario, 1, 2)', 27),
 (3, 'Minhas Vendas', 'SELECT pedi_id, IFNULL(cont_nome_fantasia, ''(sem cliente)'') AS cont_nome_fantasia, pedi_data_cadastro,
    IFNULL((SELECT SUM(peit_qtde * peit_preco) FROM pedido_item WHERE peit_pedi_id = pedi_id AND pedido_item.excluido = 0), 0) AS pedi_valor
  FROM pedido
  LEFT JOIN conta ON (cont_id = pedi_cont_id)
  WHERE pedido.excluido=0 AND IFNULL(pedi_tipo, ''Pedido'')=''Pedido'' AND pedido.ys_cola_id=@ys_cola_id
  ORDER BY pedi_data_cadastro DESC', 35),
 (4, 'Vendas por Região', 'SELECT IFNULL(zona_nome, ''Sem região'') AS zona_nome, COUNT(DISTINCT pedi_id) AS qtde_pedidos,
    IFNULL(SUM(peit_qtde * peit_preco), 0) AS valor
  FROM pedido
  LEFT JOIN conta ON (cont_id = pedi_cont_id)
  LEFT JOIN zona ON (zona_id = cont_zona_id)
  LEFT JOIN pedido_item ON (peit_pedi_id = pedi_id AND pedido_item.excluido = 0)
  WHERE pedido.excluido=0 AND IFNULL(pedi_tipo, ''Pedido'')=''Pedido''
  GROUP BY IFNULL(zona_nome, ''Sem região'') ORDER BY valor DESC', 35);
INSERT INTO mobile__relatorio_coluna (reco_id, reco_rela_id, reco_campo, reco_rotulo, reco_modo, reco_ordem, reco_formato, reco_buscavel,
  reco_ordenavel, reco_somavel) VALUES
 (201, 2, 'cola_nome', 'Contato', 'ColunaSimples.Coluna1', 1, NULL, 1, 1, 0),
 (202, 2, 'cola_data_aniversario', 'Aniversário', 'ColunaSimples.Coluna2', 2, 'Aniversário: {0}', 0, 0, 0),
 (203, 2, 'cont_nome_fantasia', 'Cliente', 'ColunaSimples.Coluna3', 3, NULL, 1, 1, 0),
 (301, 3, 'cont_nome_fantasia', 'Cliente', 'ColunaSimples.Coluna1', 1, NULL, 1, 1, 0),
 (302, 3, 'pedi_id', 'Número', 'ColunaSimples.Coluna2', 2, 'Pedido nº {0}', 1, 0, 0),
 (303, 3, 'pedi_data_cadastro', 'Emissão', 'ColunaSimples.Coluna3', 3, '{0:dd/MM/yyyy}', 0, 0, 0),
 (304, 3, 'pedi_valor', 'Total', 'ColunaSimples.Coluna4', 4, '{0:C}', 0, 0, 1),
 (401, 4, 'zona_nome', 'Região', 'ColunaSimples.Coluna1', 1, NULL, 1, 1, 0),
 (402, 4, 'qtde_pedidos', 'Pedidos', 'ColunaSimples.Coluna2', 2, '{0} pedido(s)', 0, 0, 1),
 (403, 4, 'valor', 'Total', 'ColunaSimples.Coluna3', 3, '{0:C}', 0, 0, 1);

-- Record dashboards (DraroVio.UI.DashBoard), opened for an order (7), a quote (9) and from them a customer
-- (1); each page builds its own first panel from these rows (dapa_manipulado=1), whose dapa_sql reads the
-- record by @id.
INSERT INTO mobile__dashboard (dash_id, dash_titulo, dash_grad_id, dash_form_id, dash_modu_id) VALUES
 (1, 'Cliente', 77, 12, 26), (7, 'Pedido', 79, 17, 35), (9, 'Orçamento', 82, 17, 127);
INSERT INTO mobile__dashboard_painel (dapa_id, dapa_dash_id, dapa_ordem, dapa_titulo, dapa_icone, dapa_sql, dapa_sql_exclusao, dapa_campo_titulo,
  dapa_campo_subtitulo, dapa_campo_email, dapa_campo_telefone, dapa_principal, dapa_manipulado) VALUES
 (1, 1, 1, 'Cliente', 'User', 'SELECT cont_id, cont_nome_fantasia, IFNULL(cont_razao_social, '''') AS cont_razao_social, IFNULL(cont_cnpj_cpf, '''') AS cont_cnpj_cpf,
    cont_email, cont_telefone, (IFNULL(cont_cidade, '''') || (CASE WHEN cont_uf IS NULL THEN '''' ELSE ''-'' || cont_uf END)) AS cont_cidade_uf,
    IFNULL(cont_limite_credito, 0) AS cont_limite_credito
  FROM conta WHERE cont_id=@id', 'UPDATE conta SET excluido=1 WHERE cont_id=@id', 'cont_nome_fantasia', 'cont_razao_social', 'cont_email', 'cont_telefone', 1, 1),
 (7, 7, 1, 'Pedido', 'ShoppingBag', 'SELECT pedi_id, (''Pedido nº '' || pedi_id) AS pedi_titulo, IFNULL(cont_nome_fantasia, '''') AS cont_nome_fantasia,
    cont_email, cont_telefone, pedi_data_cadastro, IFNULL(pest_nome, '''') AS pest_nome,
    IFNULL((SELECT SUM(peit_qtde * peit_preco) FROM pedido_item WHERE peit_pedi_id = pedi_id AND pedido_item.excluido = 0), 0) AS pedi_valor
  FROM pedido LEFT JOIN conta ON (cont_id = pedi_cont_id) LEFT JOIN pedido_status ON (pest_id = pedi_pest_id) WHERE pedi_id=@id',
  '', 'pedi_titulo', 'cont_nome_fantasia', 'cont_email', 'cont_telefone', 1, 1),
 (9, 9, 1, 'Orçamento', 'ShoppingBag', 'SELECT pedi_id, (''Orçamento nº '' || pedi_id) AS pedi_titulo, IFNULL(cont_nome_fantasia, '''') AS cont_nome_fantasia,
    cont_email, cont_telefone, pedi_data_cadastro, pedi_validade, IFNULL(pest_nome, '''') AS pest_nome,
    IFNULL((SELECT SUM(peit_qtde * peit_preco) FROM pedido_item WHERE peit_pedi_id = pedi_id AND pedido_item.excluido = 0), 0) AS pedi_valor
  FROM pedido LEFT JOIN conta ON (cont_id = pedi_cont_id) LEFT JOIN pedido_status ON (pest_id = pedi_pest_id) WHERE pedi_id=@id',
  '', 'pedi_titulo', 'cont_nome_fantasia', 'cont_email', 'cont_telefone', 1, 1);
INSERT INTO mobile__dashboard_grupo (dagr_id, dagr_dapa_id, dagr_nome, dagr_ordem) VALUES (11, 1, 'Dados do cliente', 1), (71, 7, 'Pedido', 1), (91, 9, 'Orçamento', 1);
INSERT INTO mobile__dashboard_resumo (dare_id, dare_dagr_id, dare_rotulo, dare_campo_bd, dare_tipo, dare_ordem) VALUES
 (111, 11, 'CNPJ/CPF', 'cont_cnpj_cpf', 'CampoTextoSimples', 1), (112, 11, 'Cidade', 'cont_cidade_uf', 'CampoTextoSimples', 2),
 (113, 11, 'Limite de crédito', 'cont_limite_credito', 'CampoMoeda', 3),
 (711, 71, 'Emissão', 'pedi_data_cadastro', 'CampoData', 1), (712, 71, 'Situação', 'pest_nome', 'CampoTextoSimples', 2),
 (713, 71, 'Total', 'pedi_valor', 'CampoMoeda', 3),
 (911, 91, 'Emissão', 'pedi_data_cadastro', 'CampoData', 1), (912, 91, 'Validade', 'pedi_validade', 'CampoData', 2),
 (913, 91, 'Situação', 'pest_nome', 'CampoTextoSimples', 3), (914, 91, 'Total', 'pedi_valor', 'CampoMoeda', 4);

-- Start and menu. A menu entry whose url names a page class with its int argument (a plain grid page).
INSERT INTO mobile__menu_item (menu_id, menu_megr_id, menu_nome, menu_icone, menu_url, menu_tipo_pagina, menu_modu_id, menu_acao_id,
  menu_status, menu_sistema, menu_ordem) VALUES
 (7001, 2, 'Equipe', 'UserTie', 'DraroVio.UI.GridPage(89)', 'Content Page', 29, 1, 'AT', 'IxlaVo', 6);

-- Home dashboard and reports. Two showcase sales for the Dashboard's "Últimas Vendas" (a draft and a
-- placed order), and the seller's visits for the visits map: one yesterday-to-now, one ten days ago, and one of
-- another seller.
INSERT INTO pedido (pedi_id, pedi_tipo, pedi_orcamento, pedi_rascunho, pedi_bloqueado, pedi_cancelado, pedi_status_envio, pedi_status,
  pedi_pest_id, pedi_cont_id, pedi_forn_id, pedi_vitr_id, pedi_data_cadastro, pedi_condicao, pedi_origem, pedi_obs, ys_cola_id) VALUES
 (13001, 'Pedido', 0, 1, 0, 0, 'N', 'Em aberto', 1, 5, 2, 1, '2026-12-05 11:00:00', 'À vista', 'Vitrine', '', 2),
 (13002, 'Pedido', 0, 0, 0, 0, 'S', 'Em aberto', 1, 4, 2, 1, '2026-12-06 16:20:00', 'À vista', 'Vitrine', '', 2);
INSERT INTO pedido_item (peit_id, peit_pedi_id, peit_prod_id, peit_qtde, peit_preco, peit_preco_real, peit_ipi, peit_embalagem, ys_cola_id) VALUES
 (13001, 13001, 4, 2, 59.90, 59.90, 0, 12, 2), (13002, 13002, 3, 1, 129.90, 129.90, 0, 6, 2);
INSERT INTO visita_check (vich_id, vich_cont_id, vich_cola_id, vich_check, vich_data, vich_latitude, vich_longitude, ys_cola_id) VALUES
 (13001, 3, 2, 0, strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime', '-2 hours'), -25.4284, -49.2733, 2),
 (13002, 4, 2, 0, strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime', '-10 days'), -23.3045, -51.1696, 2),
 (13003, 5, 3, 0, strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime', '-1 hours'), -25.4411, -49.2908, 3);
INSERT INTO visita (visi_id, visi_cont_id, visi_vich_id_in, ys_cola_id) VALUES (13001, 3, 13001, 2), (13002, 4, 13002, 2), (13003, 5, 13003, 3);
-- the sellers whose orders the user sees (perm_ids_colaboradores of "Pedidos", view; the Dashboard's last sales put it in an
-- IN list): the user's own
UPDATE permissao SET perm_ids_colaboradores='2' WHERE perm_cola_id=2 AND perm_modu_id=35 AND perm_acao_id=2;

-- Orders and quotes. A showcase (Vitrine) sale: its basket with the buyer, delivery, payment, fee and
-- discount, its items and its payment; and the payment conditions a customer's new order defaults to (R35010).
INSERT INTO vitrine_cesta (vice_id, vice_tipo_entrega, vice_nome, vice_cnpj_cpf, vice_whatsapp, vice_endereco, vice_endereco_numero,
  vice_endereco_complemento, vice_endereco_bairro, vice_endereco_cidade, vice_endereco_uf, vice_endereco_cep, vice_forma_pagamento,
  vice_frete, vice_desconto, vice_pagamento_troco, vice_data_finalizacao) VALUES
 (10001, 'Entregar', 'Ana Souza', '123.456.789-09', '(41) 98888-1111', 'Rua das Acácias', '45', 'Casa', 'Batel', 'Curitiba', 'PR',
  '80420-000', 'PIX', 10, 5, 0, '2026-12-05 18:20:00');
INSERT INTO pedido (pedi_id, pedi_tipo, pedi_orcamento, pedi_rascunho, pedi_bloqueado, pedi_cancelado, pedi_status, pedi_pest_id, pedi_cont_id,
  pedi_vitr_id, pedi_vice_id, pedi_data_cadastro, pedi_origem, pedi_obs, ys_cola_id) VALUES
 (10001, 'Pedido', 0, 0, 0, 0, 'Em aberto', 1, 5, 1, 10001, '2026-12-05 18:20:00', 'Vitrine', '', 2);
INSERT INTO pedido_item (peit_id, peit_pedi_id, peit_prod_id, peit_qtde, peit_preco, peit_preco_real, peit_ipi, peit_embalagem, peit_cor, peit_obs, ys_cola_id) VALUES
 (10001, 10001, 3, 2, 129.90, 129.90, 0, 6, 'Marrom', '', 2);
INSERT INTO pedido_faturamento (pefa_id, pefa_pedi_id, pefa_data, pefa_valor, pefa_status, ys_cola_id) VALUES (10001, 10001, '2026-12-05', 259.80, 'NC', 2);
INSERT INTO pedido_parcelas (pepa_id, pepa_pedi_id, pepa_data, pepa_valor, pepa_status, pepa_tipo_documento, ys_cola_id) VALUES
 (10001, 10001, '2026-12-05', 264.80, 'NP', 'PIX', 2);
INSERT INTO condicao_pagamento (copa_id, copa_cont_id, copa_nome, copa_parcelas, copa_intervalo_dias, copa_desconto, copa_pedido_minimo,
  copa_parcela_minima, ys_cola_id) VALUES (10001, 3, '28/56', 2, 28, 0, 500, 250, 2), (10002, 5, 'À vista', 1, 0, 2, 0, 0, 2);

-- Lists and forms. Clientes (77) also in the photo and side-by-side modes, so "Tipo de Exibição"
-- offers them and the user's saved mode applies (it does only when all three are configured); its city is a
-- text filter.
INSERT INTO mobile__grade_coluna (grco_id, grco_grad_id, grco_campo, grco_rotulo, grco_modo, grco_ordem, grco_formato, grco_removivel,
  grco_buscavel, grco_ordenavel) VALUES
 (8001, 77, 'cont_nome_mostrar', 'Cliente', 'ColunaFoto.Coluna1', 5, NULL, 0, 1, 1),
 (8002, 77, 'cont_cidade_uf', 'Cidade', 'ColunaFoto.Coluna2', 6, NULL, 1, 1, 1),
 (8003, 77, 'cont_nome_mostrar', 'Cliente', 'ColunaLadoALado.Coluna1', 7, NULL, 0, 1, 1),
 (8004, 77, 'cont_cidade_uf', 'Cidade', 'ColunaLadoALado.Coluna2', 8, NULL, 1, 1, 1);
UPDATE mobile__grade_coluna SET grco_filtro = 'GridViewFiltroTexto' WHERE grco_id = 7703;

-- Agenda. The agenda lists the rows of the users named in the user's view permission (72/2) by
-- pasting perm_ids_colaboradores into an IN list, so that row names the user.
UPDATE permissao SET perm_ids_colaboradores='2' WHERE perm_cola_id=2 AND perm_modu_id=72 AND perm_acao_id=2;
-- AgendaForm reads the chosen type by its position in the type list (after "[NENHUM]"), so type ids run 1, 2, 3...
INSERT INTO agenda_tipo (agti_id, agti_nome, ys_cola_id) VALUES (3, 'E-mail', 2), (4, 'Reunião', 2), (5, 'Follow-up', 2), (6, '(Outro)', 2);
-- the customer timeline entries the app writes with an appointment (AgendaForm), for the two seed appointments
INSERT INTO timeline (time_id, time_agen_id, time_clie_id, time_assunto, time_origem, time_mensagem, time_data, ys_cola_id) VALUES
 (11001, 1, 3, 'Visita', 'Agenda', 'Titulo: Visitar Loja Primavera - Descrição: Apresentar a coleção de verão', strftime('%Y-%m-%d 10:00:00', 'now', '+1 day'), 2),
 (11002, 2, 4, 'Ligação', 'Agenda', 'Titulo: Ligar para Sol Nascente - Descrição: Confirmar a entrega do pedido 2', strftime('%Y-%m-%d 14:00:00', 'now', '+2 day'), 2);

-- Drive. The tenant's SV.Drive service (108) with its 500 MB quota on the drive module (124), which
-- R124000 reads for the footer's total and the upload's free space.
INSERT INTO public__servico (serv_id, serv_svd, serv_plano) VALUES (108, 1, 0);
INSERT INTO public__servico_x_cota (sxco_id, sxco_serv_id, sxco_modu_id, sxco_qtde_max, sxco_qtde_sql, sxco_mensal) VALUES (12001, 108, 124, 500, NULL, 0);
INSERT INTO public__cliente_x_servico (cxse_id, cxse_clie_id, cxse_serv_id, cxse_qtde) VALUES (12001, 1, 108, 1);
INSERT INTO public__cliente_x_cota (cxco_id, cxco_clie_id, cxco_modu_id, cxco_qtde) VALUES (12001, 1, 124, 1);

-- Products and showcase. ProdutoForm's barcode field (CampoCodigoBarras: typed or scanned into prod_cod_barras).
INSERT INTO mobile__form_campo (foca_id, foca_form_id, foca_fogr_id, foca_rotulo, foca_tipo, foca_campo_db, foca_obrigatorio, foca_ordem,
  foca_removivel, foca_dica, foca_expressao_regular, foca_data_source) VALUES
 (9001, 13, 131, 'Código de barras', 'CampoCodigoBarras', 'prod_cod_barras', 0, 9, 1, NULL, NULL, NULL);
