using System.Xml.Serialization;

namespace InutNFe_v3_10
{
    /// <summary>
    /// Pedido de inutilização de numeração (inutNFe); o serviço lê só o Id de infInut.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("inutNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TInutNFe
    {
        public TInutNFeInfInut infInut { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TInutNFeInfInut
    {
        [XmlAttribute]
        public string Id { get; set; }
    }
}
