/*
 * Reads retInutNFe 3.10. The status sits in infInut, not at the root, and only cStat, xMotivo and
 * nProt are kept, so unlike the 4.00 mapping it cannot reproduce the signature or the range.
 */
using System.Xml.Serialization;

namespace RetInutNFe_v3_10
{
    /// <summary>
    /// Retorno da inutilização (retInutNFe); a situação vem dentro de infInut.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retInutNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetInutNFe
    {
        public TRetInutNFeInfInut infInut { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetInutNFeInfInut
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }
}
