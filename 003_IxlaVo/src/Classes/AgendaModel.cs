/*
 * Holds one agenda entry as settable properties: client and contact, phone, type and status, owner
 * title and name, the From–To time span with an all-day flag, a colour and a recurrence rule
 * string. It derives from ContentPage but only stores data.
 */
using System;
using Xamarin.Forms;

namespace IxlaVo.Classes
{
    public class AgendaModel : ContentPage
    {
        public string NomeCliente { get; set; }
        /// <summary>
        /// Nullable, so an entry may have no client id; ContatoId works the same way, while TipoID
        /// always holds a value.
        /// </summary>
        public int? ClienteId { get; set; }
        public string NomeContato { get; set; }
        public int? ContatoId { get; set; }
        public string Telefone { get; set; }
        public string Tipo { get; set; }
        public int TipoID { get; set; }
        public string Status { get; set; }
        public string Repete { get; set; }
        public string EventName { get; set; }
        public string EventDesc { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public bool AllDay { get; set; }
        public Color color { get; set; }
        public int ID { get; set; }
        public int IdPai { get; set; }
        public string Titulo { get; set; }
        public int TituloDonoCompromissoID { get; set; }
        public string TituloDonoCompromisso { get; set; }
        public string NomeDonoCompromisso { get; set; }
        public string RecurrenceRule { get; set; }
        public AgendaModel()
        {
        }
    }
}
