using System.Xml;
using System.Xml.Serialization;

namespace RetEnviNFe_v4_00
{
    /// <summary>
    /// Retorno da autorização do lote (retEnviNFe 4.00). No envio síncrono Item traz o protNFe.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retEnviNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEnviNFe
    {
        public string cStat { get; set; }

        public string xMotivo { get; set; }

        [XmlElement("protNFe", typeof(TProtNFe))]
        public object Item { get; set; }
    }

    /// <summary>
    /// Protocolo de autorização. É gravado sozinho com a raiz TProtNFe e lido como ProcNFe_v4_00.TProtNFe,
    /// por isso guarda todos os elementos do protocolo.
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

        public TAmb tpAmb { get; set; }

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

    public enum TAmb
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2
    }
}
