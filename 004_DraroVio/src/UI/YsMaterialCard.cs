/*
 * Material card that hides or disables itself when the current user lacks a permission. When it
 * gets a parent, it drops the shadow, and if ModuloId and AcaoId are both positive it awaits
 * User.CheckPermission. On a denial it sets IsVisible to false when FicarInvisivelSemPermissao is
 * true, and otherwise sets IsEnabled to false.
 */
using System;
using XF.Material.Forms.UI;
using Xamarin.Forms;
using DraroVio.AccessControl;

namespace DraroVio.UI
{
    public class YsMaterialCard : MaterialCard
    {
        #region Props...

        public int ModuloId
        {
            set;
            get;
        }

        public int AcaoId { set; get; } = 1;

        public bool FicarInvisivelSemPermissao { set; get;  } = true;

        #endregion

        #region Construtor...

        public YsMaterialCard()
        {

        }

        #endregion

        #region Métodos...
        /// <summary>
        /// As an async void override, the permission check finishes after OnParentSet returns, so
        /// the card can show briefly before it is hidden.
        /// </summary>
        protected async override void OnParentSet()
        {
            base.OnParentSet();

            this.HasShadow = false;

            if (ModuloId > 0)
            {
                if(AcaoId > 0)
                {
                    if (!await User.CheckPermission(ModuloId, AcaoId))
                    {
                        if (FicarInvisivelSemPermissao)
                            this.IsVisible = false;
                        else
                            this.IsEnabled = false;
                    }
                }
            }
        }
        #endregion

    }
}
