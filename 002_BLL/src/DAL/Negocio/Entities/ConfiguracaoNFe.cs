/*
 * Holds one version string for each of twelve NFe operations. The constructor sets eleven of them
 * from the shared constant "3.10" and gives the event-reception version its own literal.
 */
namespace DAL.Negocio.Entities
{
    public class ConfiguracaoNFe
    {
        /// <summary>
        /// Only the eleven properties assigned from it follow a change here; versao_recepcao_evento
        /// does not.
        /// </summary>
        private const string versao = "3.10";

        public ConfiguracaoNFe()
        {
            this.versao_nfe_autorizacao = versao;
            this.versao_nfe_consulta_cadastro = versao;
            this.versao_nfe_consulta_dest = versao;
            this.versao_nfe_consulta_protocolo = versao;
            this.versao_nfe_distribuicao_dfe = versao;
            this.versao_nfe_download_nf = versao;
            this.versao_nfe_inutilizacao = versao;
            this.versao_nfe_recepcao = versao;
            this.versao_nfe_ret_autorizacao = versao;
            this.versao_nfe_status_servico = versao;
            // Assigned from a literal rather than versao, so this version stays "1.00" even when
            // the constant changes.
            this.versao_recepcao_evento = "1.00";
            this.versao_nfe_ret_recepcao = versao;
        }

        public string versao_recepcao_evento { get; set; }

        public string versao_nfe_recepcao { get; set; }

        public string versao_nfe_ret_recepcao { get; set; }

        public string versao_nfe_consulta_cadastro { get; set; }

        public string versao_nfe_inutilizacao { get; set; }

        public string versao_nfe_consulta_protocolo { get; set; }

        public string versao_nfe_status_servico { get; set; }

        public string versao_nfe_autorizacao { get; set; }

        public string versao_nfe_ret_autorizacao { get; set; }

        public string versao_nfe_distribuicao_dfe { get; set; }

        public string versao_nfe_consulta_dest { get; set; }

        public string versao_nfe_download_nf { get; set; }

    }
}
