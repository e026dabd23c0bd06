/*
 * Holds one version string for each CTe operation. The constructor sets all six from the same
 * constant, and each can be overwritten afterwards.
 */
using System;

namespace DAL.Negocio.Entities
{
    public class ConfiguracaoCTe
    {
        /// <summary>
        /// Private constant, so changing it changes the starting value of all six properties on
        /// instances created afterwards, but not on existing objects.
        /// </summary>
        private const String versao = "3.00";

        public ConfiguracaoCTe()
        {
            this.versao_cte_consulta_protocolo = versao;
            this.versao_cte_inutilizacao = versao;
            this.versao_cte_recepcao = versao;
            this.versao_cte_recepcao_evento = versao;
            this.versao_cte_ret_recepcao = versao;
            this.versao_cte_status_servico = versao;
        }

        public String versao_cte_recepcao_evento { get; set; }

        public String versao_cte_recepcao { get; set; }

        public String versao_cte_ret_recepcao { get; set; }

        public String versao_cte_inutilizacao { get; set; }

        public String versao_cte_consulta_protocolo { get; set; }

        public String versao_cte_status_servico { get; set; }
    }
}
