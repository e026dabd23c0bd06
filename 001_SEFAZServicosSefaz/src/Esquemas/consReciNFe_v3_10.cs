using System.Xml.Serialization;

namespace consReciNFe_v3_10
{
    /// <summary>
    /// Pedido de consulta do recibo do lote (consReciNFe); o serviço lê só o nRec.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consReciNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TConsReciNFe
    {
        public string nRec { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
