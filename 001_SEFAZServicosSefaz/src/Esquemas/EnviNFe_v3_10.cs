using System.Xml.Serialization;

namespace EnviNFe_v3_10
{
    /// <summary>
    /// Lote de NF-e enviado para autorização (enviNFe); o serviço lê só o idLote.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("enviNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TEnviNFe
    {
        public string idLote { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
