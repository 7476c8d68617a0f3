/*
 * Shows a product's dashboard panel and gates its edit, delete and status buttons by the current
 * user's permissions. The constructor takes the record id as the product id and starts an
 * asynchronous permission check that clears three flags and dims the buttons it denies. Each
 * overridden click handler reads those flags before acting: edit opens a populated product form,
 * delete defers to the base panel, and the third button offers a status change popup. The flags
 * start true and are lowered only when the check finishes.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.UI;

namespace IxlaVo.Modulo.DashBoradProduto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoardProduto : DashBoardPainel
    {
        public int Prod_id { get; set; }
        public event EventHandler<ProdutoForm> OnOpenForm;

        /// <summary>
        /// Each flag starts true and is only ever set false here, never restored.
        /// </summary>
        private bool podeEditar = true;
        private bool podeApagar = true;
        private bool podeAlterarStatus = true;

        public DashBoardProduto(string painel, int formId, DataTable Dados, int RegistroId) : base(painel, formId, Dados, RegistroId)
        {
            InitializeComponent();

            this.Prod_id = RegistroId;

            // Button 4 is hidden below, and button 3 gets an icon and acts as the status button.
            var btnCompartilhar = this.ObtemBotao(4);

            var btn = this.ObtemBotao(3) as Button;
            btn.ImageSource = FontAwesome.Get("\uF2D2", Color.White, 20);

            btnCompartilhar.IsVisible = false;

            // Not awaited, so the constructor returns before the flags are set.
            ValidaPermissoes();
        }

        /// <summary>
        /// Loads the product's ys_cola_id so a restricted permission still applies to the user
        /// whose id matches it. Example: perm true, rest true, UserID 5, ysColaId 7 gives
        /// podeEditar false, and with UserID 7 it stays true.
        /// </summary>
        private async void ValidaPermissoes()
        {
            var ysColaId = 0;
            
            using (var dados = new DraroVio.Dados.SQLite.Data())
            {
                dados.Sql = "select ys_cola_id from produto where prod_id=@prod_id";
                dados.AddParameter("@prod_id", this.RegistroId);
                ysColaId = await dados.GetInteger();

            }

            var (perm, rest) = await User.CheckPermissionRestrict((int)FormEnum.Produto, (int)FormPermissionEnum.Edit);
            if (!perm)
                this.podeEditar = false;

            if ((perm && rest) && !(UserSession.UserID == ysColaId))
                this.podeEditar = false;

            (perm, rest) = await User.CheckPermissionRestrict((int)FormEnum.Produto, (int)FormPermissionEnum.Delete);
            // Denied status permission dims button 3 as well as clearing its flag.
            if (!(await User.CheckPermission((int)FormEnum.Produto, (int)FormPermissionEnum.PedidoCadastroAlterarStatus)))
            {
                (this.ObtemBotao(3) as Button).Opacity = 0.6;
                this.podeAlterarStatus = false;
            }

            if (!perm)
                this.podeApagar = false;

            if ((perm && rest) && !(UserSession.UserID == ysColaId))
                this.podeApagar = false;

            if (!this.podeApagar)
                this.ObtemBotao(2).Opacity = 0.6;

            // Without edit rights button 3 is dimmed too, since the status handler also requires
            // podeEditar.
            if (!this.podeEditar)
            {
                this.ObtemBotao(1).Opacity = 0.6;
                (this.ObtemBotao(3) as Button).Opacity = 0.6;
            }
        }

        public override async void BtnPrimary_Clicked(object sender, EventArgs e)
        {
            if (!this.podeEditar)
            {
                UserDialogs.Instance.Toast($"Você não possui permissão para editar.", TimeSpan.FromSeconds(3));
                return;
            }

            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(30);
                    

                // The form is filled by Popular before the push, so it opens already holding the
                // product's data in edit mode.
                var pedidoForm = new ProdutoForm(Prod_id, false);
                pedidoForm.RegistroId = Prod_id;
                pedidoForm.Operacao = DraroVio.UI.Form.FormOperacao.Editar;
                await pedidoForm.Popular();

                await this.Navigation.PushAsync(pedidoForm);
            }
        }

        public override async void BtnSecondary_Clicked(object sender, EventArgs e)
        {
            if (!this.podeApagar)
            {
                UserDialogs.Instance.Toast($"Você não possui permissão para excluir.", TimeSpan.FromSeconds(3));
                return;
            }

            base.BtnSecondary_Clicked(sender, e);
        }

        public override async void BtnTertiary_Clicked(object sender, EventArgs e)
        {
            // The status permission is checked again on every click, so the flag can drop even
            // after the constructor's check.
            if (!(await User.CheckPermission((int)FormEnum.Produto, (int)FormPermissionEnum.PedidoCadastroAlterarStatus)))
            {
                (this.ObtemBotao(3) as Button).Opacity = 0.6;
                this.podeAlterarStatus = false;
            }

            // The edit check runs first, so a user lacking both rights sees only the edit message.
            if (!this.podeEditar)
            {
                UserDialogs.Instance.Toast($"Você não possui permissão para editar.", TimeSpan.FromSeconds(3));
                return;
            }


            if (!this.podeAlterarStatus)
            {
                UserDialogs.Instance.Toast($"Você não possui permissão para alterar status.", TimeSpan.FromSeconds(3));
                return;
            }

            var res = await this.DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Alterar Status");
            // A null result ends the handler. Choosing Cancelar returns that text, which matches
            // no option below, so nothing opens.
            if (res == null)
                return;

            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(30);

                // The popup gets this panel as well as the product id.
                if (res.Equals("Alterar Status"))
                    await Navigation.PushPopupAsync(new ProdutoStatus(this.Prod_id, this));
            }
        }
    }
}
