/*
 * Entity for an event record holding correction text, sequence number, protocol, raw xml and event
 * date, linked to a Documento and owning a list of CampoCCe.
 */
using System;
using System.Collections.Generic;

using DAL.Negocio.Entities;

namespace Cert.Model
{
    public class CartaCorrecao: AbstractEntity
    {
        public CartaCorrecao()
        {
            // Campos starts as an empty list, so items can be added to a new instance without a
            // null check.
            Campos = new List<CampoCCe>();
        }

        public String x_correcao { get; set; }

        public String num_seq_evento { get; set; }

        public String protocolo_cce { get; set; }

        public int? fis_documento_id { get; set; }

        public virtual Documento Documento { get; set; }

        public virtual IList<CampoCCe> Campos { get; set; }

        public String xml { get; set; }

        public DateTime? data_evento { get; set; }

    }
}
