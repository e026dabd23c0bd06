using SEFAZ.Servicos.Classes.Utils;

namespace Cert
{
    /// <summary>
    /// Configuração do agente, lida de configuracao.xml na pasta do programa
    /// </summary>
    public class ConfiguracaoApp
    {
        public ConfiguracaoApp()
        {
            CfgServico = new ConfiguracaoServico();
            CfgServicoCTe = new ConfiguracaoServicoCTe();
            CfgServicoMDFe = new ConfiguracaoServicoMDFe();
        }

        public ConfiguracaoServico CfgServico { get; set; }
        public ConfiguracaoServicoCTe CfgServicoCTe { get; set; }
        public ConfiguracaoServicoMDFe CfgServicoMDFe { get; set; }

        /// <summary>
        /// Endereço da API do ERP (…/api/Agente)
        /// </summary>
        public string URI { get; set; }
        public string email { get; set; }
        public string senha { get; set; }
    }
}
