using System.Xml.Serialization;
using SEFAZ.Servicos.Classes.Utils;

namespace ConsReciNFe_v4_00
{
    /// <summary>
    /// Pedido de consulta do recibo do lote (consReciNFe 4.00).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consReciNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TConsReciNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public string nRec { get; set; }
    }
}
