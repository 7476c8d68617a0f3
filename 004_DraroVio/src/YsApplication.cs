using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DraroVio
{
    /// <summary>
    /// Base of the app class: asks for the biometric check, when the user turned it on and the
    /// device offers it, before the app goes on.
    /// </summary>
    public class YsApplication : Application
    {
        /// <summary>False while a required biometric check has not passed.</summary>
        public bool prosseguir { get; set; } = true;

        public async Task AutenticarPorBiometriaSeAplicavel()
        {
            prosseguir = true;

            if (!Reg.UsarAutenticacaoLocal || !Reg.UsuarioJaLogou)
                return;

            if (!await Utilities.LocalAuthenticationDisponivel())
                return;

            var resultado = await CrossFingerprint.Current.AuthenticateAsync(
                new AuthenticationRequestConfiguration(AppInfo.Name, "Confirme sua identidade para continuar.")
                {
                    CancelTitle = "Cancelar",
                    AllowAlternativeAuthentication = true
                });
            prosseguir = resultado.Authenticated;

            // A failed or cancelled check lets no one in: the user is logged out, as the password popup's Cancelar
            // does, and the start goes on to the sign-in page.
            if (!prosseguir)
                AccessControl.User.Logout(false);
        }
    }
}
