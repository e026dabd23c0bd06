/*
 * Reads retInutCTe 2.00 with status fields only: cStat, xMotivo and nProt inside infInut. Unlike
 * the 3.00 mapping it keeps no signature, version or number range, so it cannot be written back
 * whole.
 */
using System.Xml.Serialization;

namespace RetInutCTe_v2_00
{
    /// <summary>
    /// Retorno da inutilização do CT-e (retInutCTe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retInutCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetInutCTe
    {
        public TRetInutCTeInfInut infInut { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TRetInutCTeInfInut
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }
}
