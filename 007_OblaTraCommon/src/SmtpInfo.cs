namespace OblaTra.Common
{
    /// <summary>
    /// Mail server connection settings; Port and EnableSsl are used together when connecting.
    /// </summary>
    public class SmtpInfo
    {
			public string Server { get; set; }
			public int Port { get; set; }
			public bool EnableSsl { get; set; }
			public string User { get; set; }
			public string Password { get; set; }
			public string From { get; set; }
			
    }
}
