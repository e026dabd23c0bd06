/*
 * Holds the settings for the NF-e, CT-e and MDF-e services: where the certificate is, whether and
 * where XML is saved, state code, environment, emission type, and one version per service
 * operation. Each constructor creates an empty ConfiguracaoCertificado, so Certificado is not null
 * until a caller replaces it. The classes only hold data and validate nothing.
 */
namespace SEFAZ.Servicos.Classes.Utils
{
    /// <summary>
    /// Onde está o certificado: o arquivo (PFX) quando Arquivo é informado; senão o repositório, pelo número de série.
    /// </summary>
    public class ConfiguracaoCertificado
    {
        public string Arquivo { get; set; }
        public string Serial { get; set; }
        public string Senha { get; set; }
    }

    /// <summary>
    /// Configuração dos serviços da NF-e.
    /// </summary>
    public class ConfiguracaoServico
    {
        public ConfiguracaoServico()
        {
            // Without this, reading Certificado.Arquivo on a fresh configuration would throw a
            // NullReferenceException, though the setter can still put null back.
            Certificado = new ConfiguracaoCertificado();
        }

        public ConfiguracaoCertificado Certificado { get; set; }
        public bool SalvarXmlServicos { get; set; }
        public string DiretorioSalvarXml { get; set; }
        public Estado cUF { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public TipoEmissao tpEmis { get; set; }
        public int TimeOut { get; set; }
        public string fuso { get; set; }
        /// <summary>
        /// Each Versao property is turned into the version string of its service, and one left
        /// unset holds 0, which matches no VersaoServico member.
        /// </summary>
        public VersaoServico VersaoNfeStatusServico { get; set; }
        public VersaoServico VersaoNFeAutorizacao { get; set; }
        public VersaoServico VersaoNFeRetAutorizacao { get; set; }
        public VersaoServico VersaoNfeConsultaProtocolo { get; set; }
        public VersaoServico VersaoNfeInutilizacao { get; set; }
        public VersaoServico VersaoRecepcaoEvento { get; set; }
        public VersaoServico VersaoNfeConsultaCadastro { get; set; }
        public VersaoServico VersaoNfeConsultaDest { get; set; }
        public VersaoServico VersaoNFeDistribuicaoDFe { get; set; }
        public VersaoServico VersaoNfeDownloadNF { get; set; }
    }

    /// <summary>
    /// Configuração dos serviços do CT-e.
    /// </summary>
    public class ConfiguracaoServicoCTe
    {
        public ConfiguracaoServicoCTe()
        {
            Certificado = new ConfiguracaoCertificado();
        }

        public ConfiguracaoCertificado Certificado { get; set; }
        public bool SalvarXmlServicos { get; set; }
        public string DiretorioSalvarXml { get; set; }
        public Estado cUF { get; set; }
        /// <summary>
        /// GeraConsultaCTe_v3_00 writes this as (int)tpAmb, so taHomologacao puts 2 in the tpAmb
        /// element.
        /// </summary>
        public TipoAmbiente tpAmb { get; set; }
        /// <summary>
        /// This uses TipoEmissaoCT rather than TipoEmissao, so it offers teSVCSP (8) where the NF-e
        /// has teSVCAN (6).
        /// </summary>
        public TipoEmissaoCT tpEmis { get; set; }
        public VersaoServico VersaoCteStatusServico { get; set; }
        public VersaoServico VersaoCteRecepcao { get; set; }
        public VersaoServico VersaoCteRetRecepcao { get; set; }
        /// <summary>
        /// GeraArquivoXmlConsultaChave uses this for the consSitCTe versao attribute, and
        /// VersaoCteRetRecepcao does the same for consReciCTe.
        /// </summary>
        public VersaoServico VersaoCteConsultaProtocolo { get; set; }
        public VersaoServico VersaoCteInutilizacao { get; set; }
        public VersaoServico VersaoRecepcaoEvento { get; set; }
    }

    /// <summary>
    /// Configuração dos serviços do MDF-e.
    /// </summary>
    public class ConfiguracaoServicoMDFe
    {
        public ConfiguracaoServicoMDFe()
        {
            Certificado = new ConfiguracaoCertificado();
        }

        public ConfiguracaoCertificado Certificado { get; set; }
        public bool SalvarXmlServicos { get; set; }
        public string DiretorioSalvarXml { get; set; }
        public Estado cUF { get; set; }
        public TipoAmbiente tpAmb { get; set; }
        public VersaoServico VersaoMDFeStatusServico { get; set; }
        public VersaoServico VersaoMDFeRecepcao { get; set; }
        public VersaoServico VersaoMDFeRetRecepcao { get; set; }
        public VersaoServico VersaoMDFeConsultaProtocolo { get; set; }
        public VersaoServico VersaoMDFeConsultaNaoEncerrados { get; set; }
        public VersaoServico VersaoRecepcaoEvento { get; set; }
    }
}
