namespace IxlaVo.Classes
{
    /// <summary>
    /// The SMTP server the app sends its e-mails through (settings; the literals are the defaults).
    /// </summary>
    public static class SmtpConfig
    {
        public static string Host { get; set; } = "cloud29.mailgrid.net.br";

        public static int Porta { get; set; } = 587;

        public static bool Ssl { get; set; } = true;

        /// <summary>The account the app signs in to the SMTP server with; set by the deployment, not held in the app.</summary>
        public static string Usuario { get; set; }

        public static string Senha { get; set; }
    }
}
