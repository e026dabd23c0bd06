/*
 * Reads retEnviNFe 3.10 in the nfe namespace. Unlike the 4.00 mapping it has no protNFe item, only
 * cStat, xMotivo and infRec with nRec, the same element consReciNFe_v3_10 sends.
 */
using System.Xml.Serialization;

namespace RetEnviNFe_v3_10
{
    /// <summary>
    /// Retorno do envio do lote para autorização (retEnviNFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retEnviNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetEnviNFe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public TRetEnviNFeInfRec infRec { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEnviNFeInfRec
    {
        public string nRec { get; set; }
    }
}
