/*
 * Xamarin.Forms animation helpers built on VisualElement.Animate. Each returns a Task that
 * completes when the animation's finished callback runs, so callers can await a colour fade or a
 * height-based show or hide. MostrarElementoVisual and OcultarElementoVisual drive HeightRequest
 * and IsVisible together. OcultarElementoVisual resets HeightRequest to -1 afterwards so the
 * element goes back to its natural size.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraroVio.UI.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Animates a colour from one value to another, handing each step to callback.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            // Interpolates each channel linearly on 0–1 values, with t coming from the easing. t=0
            // gives fromColor, t=1 gives toColor, and t=0.5 from black to white gives grey 0.5.
            Func<double, Color> transform = t => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));

            var taskCompletionSource = new TaskCompletionSource<bool>();
            // The 16 ms rate gives roughly 60 steps a second. The finished callback's bool reports
            // whether the animation was cancelled, and that becomes the task's result.
            self.Animate("ColorTo", transform, callback, 16, length, easing ?? Easing.Linear, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Shows an element by growing its height from 0 to altura; a negative altura shows it at
        /// its natural height with no animation.
        /// </summary>
        public static Task MostrarElementoVisual(this VisualElement elemento, double altura = -1, Action<double, bool> aoTerminar = null, Action aoIniciar = null)
        {
            aoIniciar?.Invoke();
            elemento.IsVisible = true;
            // With a negative height there is nothing to animate, so the end callback runs at once
            // with value 1 and not cancelled.
            if (altura < 0)
            {
                aoTerminar?.Invoke(1, false);
                return Task.CompletedTask;
            }

            var tcs = new TaskCompletionSource<bool>();
            elemento.Animate("MostrarElementoVisual", h => elemento.HeightRequest = h, 0, altura, 16, 150, Easing.Linear, (v, c) =>
            {
                aoTerminar?.Invoke(v, c);
                tcs.TrySetResult(c);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Hides an element, shrinking its height to 0 first.
        /// </summary>
        public static Task OcultarElementoVisual(this VisualElement elemento, Action aoTerminar = null)
        {
            if (!elemento.IsVisible)
            {
                aoTerminar?.Invoke();
                return Task.CompletedTask;
            }

            var tcs = new TaskCompletionSource<bool>();
            // Height is the laid-out size. Before layout it is not positive, so the requested
            // height is used instead, clamped at 0 because -1 means unset.
            var altura = elemento.Height > 0 ? elemento.Height : Math.Max(elemento.HeightRequest, 0);
            elemento.Animate("OcultarElementoVisual", h => elemento.HeightRequest = h, altura, 0, 16, 150, Easing.Linear, (v, c) =>
            {
                elemento.IsVisible = false;
                elemento.HeightRequest = -1;
                aoTerminar?.Invoke();
                tcs.TrySetResult(c);
            });
            return tcs.Task;
        }

        public static string RemoveDiacritics(this string texto) => Utilities.RemoveDiacritics(texto);
    }
}
