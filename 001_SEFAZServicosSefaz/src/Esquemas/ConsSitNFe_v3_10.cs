using System.Xml.Serialization;

namespace ConsSitNFe_v3_10
{
    /// <summary>
    /// Pedido de consulta do protocolo da NF-e (consSitNFe); o serviço lê só a chave.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consSitNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TConsSitNFe
    {
        public string chNFe { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
