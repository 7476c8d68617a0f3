namespace DraroVio.UI.Dashboard
{
    /// <summary>
    /// One tab of a record's dashboard: the page, its title, its FontAwesome icon name and the
    /// record it shows.
    /// </summary>
    public class DashboardPage
    {
        public YsPage Pagina { get; set; }
        public string Titulo { get; set; }
        public string Icone { get; set; }
        public int RegistroId { get; set; }
    }
}
