/*
 * Carries one fiscal document's result from the authority to the ERP's API. SefazComum fills these
 * fields from an authorization protocol or a cancellation event, then posts the object as JSON.
 */
using System;

using DAL.Negocio.Entities;

namespace Cert.Model
{
    /// <summary>
    /// Documento fiscal com o resultado da SEFAZ, enviado à API do ERP
    /// </summary>
    public class Documento: AbstractEntity
    {
        public String tp_amb { get; set; }

        public byte[] dig_val { get; set; }

        public String c_stat { get; set; }

        public String x_motivo { get; set; }

        public String versao { get; set; }

        public String numero_recibo { get; set; }

        public String dh_recbto { get; set; }

        /// <summary>
        /// Set to 2 for authorized, 3 for cancelled and 5 for rejected, as SefazComum sets it.
        /// </summary>
        public int cd_situacao { get; set; }

        public String protocolo { get; set; }

        public String chave { get; set; }

        public String xml { get; set; }

        public String justificativa_cancelamento { get; set; }

        public String data_cancelamento { get; set; }

        public String dh_reg_evento { get; set; }
    }
}
