using System.Xml;
using System.Xml.Serialization;

namespace ProcNFe_v4_00
{
    /// <summary>
    /// NF-e com o seu protocolo (nfeProc 4.00). É lida dos docZip da distribuição e montada em
    /// GeraProcNFe_v4_00, onde NFe e protNFe vazios só dão os lugares que o texto assinado ocupa depois.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("nfeProc", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNfeProc
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TNFe NFe { get; set; }

        public TProtNFe protNFe { get; set; }
    }

    /// <summary>
    /// Só os campos lidos na distribuição.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFe
    {
        public TNFeInfNFe infNFe { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFe
    {
        public TNFeInfNFeIde ide { get; set; }

        public TNFeInfNFeEmit emit { get; set; }

        public TNFeInfNFeTotal total { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeIde
    {
        public string serie { get; set; }

        public string nNF { get; set; }

        public string dhEmi { get; set; }

        public TNFeInfNFeIdeTpNF tpNF { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeEmit
    {
        [XmlElement("CNPJ")]
        [XmlElement("CPF")]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        public string xNome { get; set; }

        public string IE { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTotal
    {
        public TNFeInfNFeTotalICMSTot ICMSTot { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTotalICMSTot
    {
        public string vNF { get; set; }
    }

    /// <summary>
    /// Protocolo de autorização. Sozinho é gravado com a raiz TProtNFe, como os TProtNFe de
    /// RetEnviNFe_v4_00 e RetConsSitNFe_v4_00, de onde é lido; guarda todos os elementos do protocolo.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProtNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TProtNFeInfProt infProt { get; set; }

        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProtNFeInfProt
    {
        [XmlAttribute]
        public string Id { get; set; }

        public string tpAmb { get; set; }

        public string verAplic { get; set; }

        public string chNFe { get; set; }

        public string dhRecbto { get; set; }

        public string nProt { get; set; }

        [XmlElement(DataType = "base64Binary")]
        public byte[] digVal { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string cMsg { get; set; }

        public string xMsg { get; set; }
    }

    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }

    public enum TNFeInfNFeIdeTpNF
    {
        [XmlEnum("0")] Item0,
        [XmlEnum("1")] Item1
    }
}
