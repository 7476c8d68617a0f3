-- Stand-in for the company server's tenant data (issue 3): one tenant on a trial, its user with an
-- account and permissions, and a few customers, suppliers, products, orders, quotes and agenda
-- entries. The configuration rows (menu, grids, forms, dashboards) come with later issues.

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
 (2, 'FORNECEDOR', 'PJ', 'F2', 'Calçados Boa Vista', 'Boa Vista Calçados S.A.', '22.333.444/0001-90', 'Rua do Couro', '12',
  'Centro', '86010-000', 'Londrina', 'PR', 2, 2, '(43) 3333-2000', 'comercial@boavista.example', 'Ativo', 0, 2, 2),
 (3, 'CLIENTE', 'PJ', 'C1', 'Loja Primavera', 'Primavera Comércio de Roupas Ltda', '33.444.555/0001-02', 'Rua XV de Novembro', '800',
  'Centro', '80020-310', 'Curitiba', 'PR', 1, 1, '(41) 3030-3030', 'compras@primavera.example', 'Ativo', 20000, 2, 2),
 (4, 'CLIENTE', 'PJ', 'C2', 'Mercado Sol Nascente', 'Sol Nascente Supermercados Ltda', '44.555.666/0001-13', 'Av. Brasil', '2500',
  'Jardim América', '86020-000', 'Londrina', 'PR', 2, 2, '(43) 3040-4040', 'contato@solnascente.example', 'Ativo', 15000, 2, 2),
 (5, 'CLIENTE', 'PF', 'C3', 'Ana Souza', 'Ana Souza', '123.456.789-09', 'Rua das Acácias', '45',
  'Batel', '80420-000', 'Curitiba', 'PR', 1, 1, '(41) 98888-1111', 'ana.souza@mail.example', 'Ativo', 3000, 2, 2);
INSERT INTO colaborador (cola_id, cola_nome, cola_email2, cola_telefone, cola_tipo, cola_cont_id, cola_comprador, cola_data_aniversario, ys_cola_id)
VALUES (3, 'Carla Primavera', 'carla@primavera.example', '(41) 3030-3031', 'CONTATO', 3, 1, '1985-03-10 00:00:00', 2);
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
  agen_cont_id, agen_cola_id_org, agen_cola_id_dst, agen_clie_id, agen_agti_id, ys_cola_id) VALUES
 (1, 'Visitar Loja Primavera', 'Apresentar a coleção de verão', 'Rua XV de Novembro, 800', 'Visita', 'Emaberto',
  strftime('%Y-%m-%d 10:00:00', 'now', '+1 day'), strftime('%Y-%m-%d 11:00:00', 'now', '+1 day'), 0, 3, 2, 2, 1, 1, 2),
 (2, 'Ligar para Sol Nascente', 'Confirmar a entrega do pedido 2', '', 'Ligação', 'Emaberto',
  strftime('%Y-%m-%d 14:00:00', 'now', '+2 day'), strftime('%Y-%m-%d 14:30:00', 'now', '+2 day'), 0, 4, 2, 2, 1, 2, 2);
