/*
 * Plain holder for a name, a date and an order id, with no logic of its own.
 */
using System;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R35016Retorno
    {
        public string Nome { get; set; }
        public DateTime Data { get; set; }
        public int IdPedido { get; set; }
    }
}
