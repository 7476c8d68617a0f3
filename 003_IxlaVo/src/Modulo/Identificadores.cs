namespace IxlaVo.Modulo
{
    // The ids the pages pass to the permission checks and to their grid and form bases: module ids
    // (permissao.perm_modu_id), action ids (perm_acao_id: 1 open, 2 view, 3 insert, 4 edit, 5 delete,
    // 19 change status), grid ids (mobile__grade) and form ids (mobile__form).

    /// <summary>Module ids the home screen checks.</summary>
    public static class EntityPermission
    {
        public const int Contas = 26;
        public const int Pedidos = 35;
        public const int Agenda = 72;
        public const int Produtos = 1009;
    }

    public static class PermissionLevel
    {
        public const int Read = 1;
        public const int Insert = 3;
    }

    /// <summary>Actions of the SV.Drive page.</summary>
    public static class Permission
    {
        public const int Add = 3;
        public const int Delete = 5;
    }

    public enum ModuleButtonId
    {
        Edit = 4,
        Delete = 5
    }

    /// <summary>The grid of a customer's contacts (the contacts grid).</summary>
    public static class ModoExibicaoGrid
    {
        public const int CardList = 84;
    }

    /// <summary>The grid of a customer's sellers (the sellers grid).</summary>
    public static class NomeEmpresaVariavel
    {
        public const int VENDEDOR = 89;
    }

    public enum FormEnum
    {
        Produto = 1009
    }

    public enum FormPermissionEnum
    {
        Edit = 4,
        Delete = 5,
        PedidoCadastroAlterarStatus = 19
    }

    /// <summary>Field ids of the appointment form (mobile__form_campo).</summary>
    public enum FormCampos
    {
        Inicio = 70038,
        Fim = 70039
    }

    public enum MenuItens
    {
        Compromisso = 72
    }

    public enum PermissoesAcessoBotoes
    {
        GridVitrine_ConfigurarVitrine = 20008
    }

    /// <summary>Toast durations in seconds.</summary>
    public static class DurationMsgToast
    {
        public const int Curta = 3;
    }

    /// <summary>Form ids.</summary>
    public static class TabelaRegistroId
    {
        public const int PRODUTO = 13;
    }

    public static class TiposPagina
    {
        public const int FormDecasa = 5;
    }

    public enum ClienteVendasPermissionMenus
    {
        FormCliente = 26
    }

    public enum ClienteVendasPermissionInputs
    {
        IncluirCliente = 3,
        AlterarStatusAoEditar = 19
    }
}

namespace IxlaVo.RegrasNegocio
{
    /// <summary>Grid ids of the pages that list these tables; VitrineForm's form id is the showcase's.</summary>
    public static class TableMapping
    {
        public const int Vitrine = 86;
        public const int Vendedores = 89;
        public const int VisitaCliente = 90;
    }
}

namespace IxlaVo.YSPages
{
    /// <summary>Action ids of the permission checks.</summary>
    public enum Funcao
    {
        Inserir = 3,
        Editar = 4,
        Excluir = 5
    }
}

namespace IxlaVo
{
    /// <summary>What the sync page does when it opens.</summary>
    public enum TipoSincronia
    {
        Nenhum,
        PrimeiraSincronia,
        SincroniaParcial,
        SincroniaTotal
    }

    /// <summary>The seller and the year and month a sales-goals filter chose.</summary>
    public class VendedorDetalhe
    {
        public int ID1 { get; set; }
        public string Ano { get; set; }
        public string Mes { get; set; }

        public VendedorDetalhe(int id)
        {
            ID1 = id;
        }
    }
}
