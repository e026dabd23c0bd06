/*
 * Entity for a received document record: access key, issuer data, issue date, total, document and
 * manifestation status enums, event details, and the stored XML for each kind of manifestation and
 * for the document itself. It also carries import feedback and download flags. GetTpEvento turns a
 * SituacaoManifestacao into the six-digit event code string used for that manifestation.
 */
using System;

using DAL.Negocio.Entities;

namespace Ralmevan.Model
{
    public class MDe: AbstractEntity
    {
        /// <summary>
        /// Empty body; the base constructor still sets id to 0 and isLogTable to true.
        /// </summary>
        public MDe()
        {

        }

        public String chave_acesso { get; set; }

        public String serie { get; set; }

        public String numero { get; set; }

        public String razao_social { get; set; }

        public String cnpj { get; set; }

        public String ie { get; set; }

        public DateTime dt_emissao { get; set; }

        public TpOperacao tp_operacao { get; set; }

        public decimal vl_total_nfe { get; set; }

        public SituacaoDocumento situacao_nfe { get; set; }

        public SituacaoManifestacao situacao_manifesto { get; set; }

        /// <summary>
        /// These dates are non-nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime dh_recbto { get; set; }

        public DateTime dh_evento { get; set; }

        /// <summary>
        /// Nullable, unlike the event dates, so a record without an event sequence keeps null here.
        /// </summary>
        public int? n_seq_evento { get; set; }

        public String desc_evento { get; set; }

        public String x_correcao { get; set; }

        public DateTime dh_recbto_cce { get; set; }

        public String xml_ciencia { get; set; }

        public String xml_confirmacao { get; set; }

        public String xml_desconhecimento { get; set; }

        public String xml_op_nao_realizada { get; set; }

        public String xml_nfe { get; set; }

        public int? sis_empresa_id { get; set; }

        public bool is_download { get; set; }

        public string ultimo_nsu { get; set; }

        public string versao { get; set; }

        public string cnpj_dest { get; set; }

        public String msgFeedbackImport { get; set; }

        public Boolean ultimo_30 { get; set; }

        /// <summary>
        /// Checks the four known states in turn, for example CONFIRMACAO returns "210200" and
        /// DESCONHECIMENTO returns "210220".
        /// </summary>
        public String GetTpEvento(SituacaoManifestacao param)
        {
            if (param == SituacaoManifestacao.CIENCIA)
                return "210210";

            if (param == SituacaoManifestacao.CONFIRMACAO)
                return "210200";

            if (param == SituacaoManifestacao.DESCONHECIMENTO)
                return "210220";

            if (param == SituacaoManifestacao.OPERACAO_NAO_REALIZADA)
                return "210240";

            // Any other value falls back to the CIENCIA code "210210".
            return "210210";
        }
    }
}
