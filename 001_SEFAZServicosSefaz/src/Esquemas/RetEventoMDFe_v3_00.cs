/*
 * Matches the 1.00 event reply field for field; the namespace RetEventoMDFe_v3_00 only separates
 * the types. All values are strings, so nProt keeps its text exactly as sent.
 */
using System.Xml.Serialization;

namespace RetEventoMDFe_v3_00
{
    /// <summary>
    /// Retorno do evento do MDF-e (retEventoMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retEventoMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetEvento
    {
        public TRetEventoInfEvento infEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TRetEventoInfEvento
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }
}
