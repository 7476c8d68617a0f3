/*
 * Reads used and total storage figures from a business rule and shows them in the footer as a text
 * summary plus an animated, colour-coded progress bar. When the result is missing, the total is
 * zero or any exception is raised, Erro replaces the summary with a fixed message instead.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Logs;
using OblaTra.BusinessRules;
using BrinoDor.RegrasNegocio;
using BusinessRule = DraroVio.BusinessRule;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SvDriveRodape : ContentView
    {
        public SvDrive Pagina { get; set; }

        public SvDriveRodape()
        {
            InitializeComponent();
        }

        public void PopularDados()
        {
            try
            {
                var resultado = BusinessRule.Get(new R124000());
                if (resultado == null)
                {
                    Erro();
                    return;
                }

                var usado = resultado.EspacoUtilizadoMb.GetValueOrDefault();
                var total = resultado.EspacoTotalMb.GetValueOrDefault();

                // When the total is zero, the free-space figure is used as the total, so that it
                // becomes the divisor for the percentage.
                total = total == 0 ? resultado.EspacoGratuitoMb : total;
                if (total == 0)
                {
                    Erro();
                    return;
                }

                // The used share as a fraction, e.g. 512 used of 2048 gives 0.25, which later
                // picks the bar colour and sets the bar length.
                var porcentagem = ((100 * usado) / total) / 100;

                // The same ratio scaled to a percentage for display, e.g. 25.
                var porcentagemString = Math.Round(Convert.ToDecimal((100 * usado) / total), 2);
                var usadoString = Math.Round(Convert.ToDecimal(usado), 2);
                var totalString = Math.Round(total, 2);

                // Exactly one of these four lines applies, showing each figure in GB (divided by
                // 1024) once it reaches 1024, e.g. 512 of 2048 reads "512 MB de 2 GB (25%)".
                // this.total is the label, not the local total.
                if (usadoString < 1024 && totalString < 1024) this.total.Text = usadoString.ToString() + " MB de " + total.ToString() + " MB (" + porcentagemString.ToString() + "%)";
                if (usadoString >= 1024 && totalString < 1024) this.total.Text = Math.Round((usadoString / 1024), 2).ToString() + " GB de " + total.ToString() + " MB (" + porcentagemString.ToString() + "%)";
                if (usadoString < 1024 && totalString >= 1024) this.total.Text = usadoString.ToString() + " MB de " + Math.Round((totalString / 1024), 2).ToString() + " GB (" + porcentagemString.ToString() + "%)";
                if (usadoString >= 1024 && totalString >= 1024) this.total.Text = Math.Round((usadoString / 1024), 2).ToString() + " GB de " + Math.Round((totalString / 1024), 2).ToString() + " GB (" + porcentagemString.ToString() + "%)";

                //Ficar Verde
                if (porcentagem < (decimal)0.7) //Cor Bootstrap -> Verde Sombreado
                {
                    this.progressBar.ProgressColor = Color.FromHex("#28A745");
                }
                //Ficar Amarelo
                else if (porcentagem >= (decimal)0.7 && porcentagem < (decimal)0.9) //Cor Bootstrap -> Amarelo Sombreado
                {
                    this.progressBar.ProgressColor = Color.FromHex("#FFC107");
                }
                //Ficar Vermelho
                else if (porcentagem >= (decimal)0.9) //Cor Bootstrap -> Vermelho Sombreado
                {
                    this.progressBar.ProgressColor = Color.FromHex("#DC3545");
                }

                // Caps the bar at full when usage exceeds the total, and animates it linearly over
                // 2000 ms.
                this.progressBar.ProgressTo(porcentagem > 1 ? 1 : Convert.ToDouble(porcentagem), 2000, Easing.Linear);
            }
            catch (BusinessRuleException ex)
            {
                // Both handlers log the exception and then show the same error text.
                SystemLog.Write(ex);
                Erro();
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                Erro();
            }
        }

        /// <summary>
        /// Shrinks the label font so that the longer error sentence fits in place of the usage
        /// summary.
        /// </summary>
        private void Erro()
        {
            this.total.FontSize = 12;
            this.total.Text = "Não foi possível carregar a quantidade de dados utilizados no SVDrive.";
        }
    }
}
