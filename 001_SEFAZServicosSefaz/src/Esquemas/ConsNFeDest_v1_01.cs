using System.Xml.Serialization;

namespace ConsNFeDest_v1_01
{
    /// <summary>
    /// Pedido de consulta das NF-e destinadas (consNFeDest); o serviço lê só o CNPJ.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consNFeDest", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TConsNFeDest
    {
        public string CNPJ { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
