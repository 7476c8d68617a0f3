/*
 * Keeps user settings in the Xamarin.Forms application properties dictionary, which persists
 * across app restarts once saved. Each setting is a static property whose getter calls
 * getPropriedade and whose setter calls setPropriedade with a fixed key beginning with "sv-". The
 * key ties a property to its stored value, so changing a key makes previously saved values
 * unreachable. Application.Current must exist before any setting is read or written.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;

namespace IxlaVo.Classes
{
    public static class MovelReg
    {
        /// <summary>
        /// Returns default(T) when the key is absent, so unset Boolean settings read false,
        /// escolhaNomeTipo reads 0 and string settings read null. A present value is cast directly
        /// to T, so a value stored as another type throws InvalidCastException instead of being
        /// converted.
        /// </summary>
        public static T getPropriedade<T>(string nome)
        {
            if (Application.Current.Properties.ContainsKey(nome))
                return (T)Application.Current.Properties[nome];
            else
            {
                return default(T);
            }
        }

        public static void setPropriedade(string nome, object valor)
        {

            // Null is never stored: it removes the key, so the next read returns default(T), just
            // as for a setting that was never written.
            if (valor == null)
            {
                // remove os valores nulos do dicionário de dados
                if (Application.Current.Properties.ContainsKey(nome))
                    Application.Current.Properties.Remove(nome);
            }
            else
                Application.Current.Properties[nome] = valor;
            // SavePropertiesAsync is started without being awaited, so the method returns before
            // the save completes. Every setter call starts its own save.
            Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// The setter only accepts an int, so the boxed value it stores always matches the int cast
        /// in the getter.
        /// </summary>
        public static int escolhaNomeTipo { get => getPropriedade<int>("sv-escolha-nome"); set => setPropriedade("sv-escolha-nome", value); }
        /// <summary>
        /// String settings such as this one are removed from the dictionary when set to null.
        /// </summary>
        public static string senhaUsuario { get => getPropriedade<string>("sv-senha-usuario"); set => setPropriedade("sv-senha-usuario", value); }
        public static string tipoUsuario { get => getPropriedade<string>("sv-tipo-usuario"); set => setPropriedade("sv-tipo-usuario", value);}
        /// <summary>
        /// For Boolean settings, assigning false stores false instead of removing the key, though
        /// it reads the same as an unset key.
        /// </summary>
        public static Boolean notificacaoSincronia { get => getPropriedade<Boolean>("sv-notificacao-sincronia"); set => setPropriedade("sv-notificacao-sincronia", value); }
        public static string emailSincronia { get => getPropriedade<string>("sv-email-sincronia"); set => setPropriedade("sv-email-sincronia", value);}
        public static Boolean mostrarProdutoInativo { get => getPropriedade<Boolean>("sv-mostrar-produto"); set => setPropriedade("sv-mostrar-produto", value); }
        public static Boolean escolhaBiometria { get => getPropriedade<Boolean>("sv-escolha-biometria"); set => setPropriedade("sv-escolha-biometria", value); }
        public static Boolean escolhaIncrementarEmabalagem { get => getPropriedade<Boolean>("sv-escolha-incrementar"); set => setPropriedade("sv-escolha-incrementar", value); }
        public static Boolean escolhaIndustriaInativa { get => getPropriedade<Boolean>("sv-escolha-industria"); set => setPropriedade("sv-escolha-industria", value); }
        public static Boolean escolhaSincronia { get => getPropriedade<Boolean>("sv-escolha-sincronia"); set => setPropriedade("sv-escolha-sincronia", value); }
        public static Boolean calcularSTnoIPIdoProduto { get => getPropriedade<Boolean>("sv-calcular-st"); set => setPropriedade("sv-calcular-st", value); }
        public static Boolean mostrarMensagemProdutoJaAdicionado { get => getPropriedade<Boolean>("sv-produto-jaadicionado"); set => setPropriedade("sv-produto-jaadicionado", value); }
        public static Boolean permitirItensRepetido { get => getPropriedade<Boolean>("sv-itens-repetidos"); set => setPropriedade("sv-itens-repetidos", value); }
        public static Boolean mostrarPrecoRecenteProduto { get => getPropriedade<Boolean>("sv-preco-recente"); set => setPropriedade("sv-preco-recente", value); }
        public static Boolean mostrarPrecoBrutoAdicionar { get => getPropriedade<Boolean>("sv-preco-bruto"); set => setPropriedade("sv-preco-bruto", value); }
        public static Boolean aplicarDescontoPrecoTabela { get => getPropriedade<Boolean>("sv-desconto-tabela"); set => setPropriedade("sv-desconto-tabela", value); }
        public static Boolean naoEmitirTabelasDiferentes { get => getPropriedade<Boolean>("sv-emitir-tabelasdif"); set => setPropriedade("sv-emitir-tabelasdif", value); }
        public static Boolean mostrarApenasIndustriasRelacionadas { get => getPropriedade<Boolean>("sv-industrias-relacionadas"); set => setPropriedade("sv-industrias-relacionadas", value); }
        public static Boolean usarNovoEmissorPedido { get => getPropriedade<Boolean>("sv-novo-emissor"); set => setPropriedade("sv-novo-emissor", value); }
        public static Boolean atualizarParcelasPedidos { get => getPropriedade<Boolean>("sv-parcelas-pedidos"); set => setPropriedade("sv-parcelas-pedidos", value); }
        public static Boolean mostrarProdutosCategoriaRelacionada { get => getPropriedade<Boolean>("sv-categoria-relacionada"); set => setPropriedade("sv-categoria-relacionada", value); }
        public static Boolean copiarDataEmissaoPraFatura { get => getPropriedade<Boolean>("sv-copiar-emissao"); set => setPropriedade("sv-copiar-emissao", value); }
        public static Boolean enviarEmailIndustriaOrcamento { get => getPropriedade<Boolean>("sv-email-orcamento"); set => setPropriedade("sv-email-orcamento", value); }
        public static Boolean naoEmitirPedidoMaiorQCredito { get => getPropriedade<Boolean>("sv-emitir-pedidocredito"); set => setPropriedade("sv-emitir-pedidocredito", value); }
        /// <summary>
        /// Unlike the Boolean settings around it, this one holds a string, so it reads null until
        /// it is written.
        /// </summary>
        public static String naoEmitirPedidoClienteStatus { get => getPropriedade<String>("sv-emitir-pedido-clientestatus"); set => setPropriedade("sv-emitir-pedido-clientestatus", value); }
        public static Boolean emitirPedidoProdutoSemEstoque { get => getPropriedade<Boolean>("sv-emitir-pedido-produtosemestoque"); set => setPropriedade("sv-emitir-pedido-produtosemestoque", value); }
        public static Boolean mostrarMensagemSemEstoque { get => getPropriedade<Boolean>("sv-mostrar-mensagem-semestoque"); set => setPropriedade("sv-mostrar-mensagem-semestoque", value); }
        public static Boolean bloquearPedidoAoEnviar { get => getPropriedade<Boolean>("sv-bloquear-pedido-ao-enviar"); set => setPropriedade("sv-bloquear-pedido-ao-enviar", value); }

    }
}
