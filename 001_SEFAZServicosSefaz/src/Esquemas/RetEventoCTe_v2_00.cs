/*
 * Maps retEventoCTe. The root has no status of its own: cStat, xMotivo and nProt sit inside
 * infEvento, so a reply without infEvento leaves that property null.
 */
using System.Xml.Serialization;

namespace RetEventoCTe_v2_00
{
    /// <summary>
    /// Retorno do evento do CT-e (retEventoCTe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retEventoCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetEvento
    {
        public TRetEventoInfEvento infEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TRetEventoInfEvento
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }
}
