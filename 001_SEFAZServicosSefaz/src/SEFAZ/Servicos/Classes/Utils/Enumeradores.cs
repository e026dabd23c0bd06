using System.Xml.Serialization;

namespace SEFAZ.Servicos.Classes.Utils
{
    /// <summary>
    /// Unidades da federação; o valor é o código IBGE, usado como cUF nas mensagens.
    /// </summary>
    public enum Estado
    {
        [XmlEnum("11")] RO = 11,
        [XmlEnum("12")] AC = 12,
        [XmlEnum("13")] AM = 13,
        [XmlEnum("14")] RR = 14,
        [XmlEnum("15")] PA = 15,
        [XmlEnum("16")] AP = 16,
        [XmlEnum("17")] TO = 17,
        [XmlEnum("21")] MA = 21,
        [XmlEnum("22")] PI = 22,
        [XmlEnum("23")] CE = 23,
        [XmlEnum("24")] RN = 24,
        [XmlEnum("25")] PB = 25,
        [XmlEnum("26")] PE = 26,
        [XmlEnum("27")] AL = 27,
        [XmlEnum("28")] SE = 28,
        [XmlEnum("29")] BA = 29,
        [XmlEnum("31")] MG = 31,
        [XmlEnum("32")] ES = 32,
        [XmlEnum("33")] RJ = 33,
        [XmlEnum("35")] SP = 35,
        [XmlEnum("41")] PR = 41,
        [XmlEnum("42")] SC = 42,
        [XmlEnum("43")] RS = 43,
        [XmlEnum("50")] MS = 50,
        [XmlEnum("51")] MT = 51,
        [XmlEnum("52")] GO = 52,
        [XmlEnum("53")] DF = 53
    }

    /// <summary>
    /// Ambiente: 1 produção, 2 homologação. Producao e Homologacao são outros nomes dos mesmos valores.
    /// </summary>
    public enum TipoAmbiente
    {
        [XmlEnum("1")] taProducao = 1,
        [XmlEnum("2")] taHomologacao = 2,
        [XmlIgnore] Producao = taProducao,
        [XmlIgnore] Homologacao = taHomologacao
    }

    /// <summary>
    /// Tipo de emissão da NF-e (tpEmis); o nome sem o prefixo "te" é a descrição.
    /// </summary>
    public enum TipoEmissao
    {
        teNormal = 1,
        teSVCAN = 6,
        teSVCRS = 7
    }

    /// <summary>
    /// Tipo de emissão do CT-e (tpEmis).
    /// </summary>
    public enum TipoEmissaoCT
    {
        teNormal = 1,
        teSVCRS = 7,
        teSVCSP = 8
    }

    /// <summary>
    /// Versões dos serviços; Versao100 é outro nome de ve100.
    /// </summary>
    public enum VersaoServico
    {
        ve100 = 100,
        [XmlIgnore] Versao100 = ve100,
        ve101 = 101,
        ve200 = 200,
        ve300 = 300,
        ve310 = 310,
        ve400 = 400
    }

    public enum ServicoNFe
    {
        NfeStatusServico,
        NFeAutorizacao,
        NFeRetAutorizacao,
        NfeConsultaProtocolo,
        NfeInutilizacao,
        RecepcaoEvento,
        NfeConsultaCadastro,
        NfeConsultaDest,
        NFeDistribuicaoDFe,
        DistribuicaoDFe = NFeDistribuicaoDFe,
        NfeDownloadNF
    }

    public enum ServicoCTe
    {
        CteStatusServico,
        CteRecepcao,
        CteRetRecepcao,
        CteConsultaProtocolo,
        CteInutilizacao,
        RecepcaoEvento
    }

    public enum ServicoMDFe
    {
        MdfeStatusServico,
        MdfeRecepcao,
        MdfeRetRecepcao,
        MDFeRetRecepcao = MdfeRetRecepcao,
        MdfeConsultaProtocolo,
        MDFeConsultaProtocolo = MdfeConsultaProtocolo,
        RecepcaoEvento,
        MdfeConsultaNaoEncerrados
    }

    public enum TipoRecepcaoEvento
    {
        Nenhum,
        Cancelamento,
        ManifestacaodestinatarioEmbebido
    }

    /// <summary>
    /// Código de regime tributário.
    /// </summary>
    public enum CRT
    {
        SimplesNacional = 1,
        SimplesNacionalExcessoSublimite = 2,
        RegimeNormal = 3
    }

    public enum ModeloDocumento
    {
        NFe = 55,
        NFCe = 65
    }
}

namespace SEFAZ.Servicos.Classes.Enumerador
{
}
