/*
 * Holds one version string for each MDFe operation. The constructor sets all six, including the
 * unclosed-documents query, from the same constant.
 */
using System;

namespace DAL.Negocio.Entities
{
    public class ConfiguracaoMDFe
    {
        /// <summary>
        /// Private constant, so changing it changes the starting value of all six properties on
        /// instances created afterwards, but not on existing objects.
        /// </summary>
        private const String versao = "3.00";

        public ConfiguracaoMDFe()
        {
            this.versao_mdfe_consulta_nao_encerrados = versao;
            this.versao_mdfe_consulta_protocolo = versao;
            this.versao_mdfe_recepcao = versao;
            this.versao_mdfe_recepcao_evento = versao;
            this.versao_mdfe_ret_recepcao = versao;
            this.versao_mdfe_status_servico = versao;
        }

        public String versao_mdfe_recepcao_evento { get; set; }

        public String versao_mdfe_recepcao { get; set; }

        public String versao_mdfe_ret_recepcao { get; set; }

        public String versao_mdfe_consulta_protocolo { get; set; }

        public String versao_mdfe_status_servico { get; set; }

        public String versao_mdfe_consulta_nao_encerrados { get; set; }
    }
}
