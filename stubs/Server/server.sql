-- Stand-in for the company server's own records: sign-in accounts, tokens, tenants and sync runs.
CREATE TABLE conta_acesso (email TEXT PRIMARY KEY COLLATE NOCASE, senha TEXT NOT NULL, schema TEXT NOT NULL, clie_id INTEGER, cola_id INTEGER,
  system_id INTEGER DEFAULT 0, svd BOOLEAN DEFAULT 0);
CREATE TABLE token (token TEXT PRIMARY KEY, email TEXT, system TEXT, expiracao TEXT);
CREATE TABLE tenant (schema TEXT PRIMARY KEY, criado TEXT NOT NULL);
CREATE TABLE sincronia (sync_id INTEGER PRIMARY KEY, token TEXT, tipo TEXT, inicio TEXT, fim TEXT);
INSERT INTO conta_acesso (email, senha, schema, clie_id, cola_id) VALUES ('vera@demo.example', 'demo1234', 'demo', 1, 2);
-- Each tenant's drive settings the drive API answers (api/drive/espacoGratuito, api/drive/extensoesValidas):
-- the free allowance in MB and the file types an upload may have (the demo tenant takes no archives).
CREATE TABLE drive (schema TEXT PRIMARY KEY, espaco_gratuito_mb INTEGER NOT NULL, extensoes_validas TEXT NOT NULL);
INSERT INTO drive VALUES ('demo', 100, 'cdr,csv,doc,docx,emb,html,jpeg,jpg,gif,ods,ots,ott,pdf,png,ppt,pptx,rtf,txt,xls,xlsx,xml');
-- The postal addresses the CEP lookup answers (cep/{digits}/json, what DraroVio.Utilities.ConsultarCep asks):
-- the CEP's eight digits, its street, district, city and state; a CEP not here is answered {"erro": true}.
CREATE TABLE cep (cep TEXT PRIMARY KEY, logradouro TEXT NOT NULL, bairro TEXT NOT NULL, localidade TEXT NOT NULL, uf TEXT NOT NULL);
INSERT INTO cep VALUES ('80010000', 'Praça Tiradentes', 'Centro', 'Curitiba', 'PR'), ('80420000', 'Rua Comendador Araújo', 'Batel', 'Curitiba', 'PR'),
  ('86010000', 'Rua Sergipe', 'Centro', 'Londrina', 'PR'), ('01310100', 'Avenida Paulista', 'Bela Vista', 'São Paulo', 'SP');
