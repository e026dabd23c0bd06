using System.Xml;
using System.Xml.Serialization;

namespace EnvCCe_v4_00
{
    /// <summary>
    /// Lote de eventos de carta de correção da NF-e (evento 110110). O evento é assinado à parte e lido de volta,
    /// por isso cada classe guarda todos os elementos do documento, a assinatura incluída.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("envEvento", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEnvEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public string idLote { get; set; }

        [XmlElement("evento")]
        public TEvento[] evento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TEventoInfEvento infEvento { get; set; }

        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEvento
    {
        [XmlAttribute]
        public string Id { get; set; }

        public string cOrgao { get; set; }

        public string tpAmb { get; set; }

        public string CNPJ { get; set; }

        public string CPF { get; set; }

        public string chNFe { get; set; }

        public string dhEvento { get; set; }

        public string tpEvento { get; set; }

        public string nSeqEvento { get; set; }

        public string verEvento { get; set; }

        public TEventoInfEventoDetEvento detEvento { get; set; }
    }

    /// <summary>
    /// Os elementos do detalhe são guardados como vieram, na mesma ordem, para que a assinatura continue valendo.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEventoDetEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }
}
