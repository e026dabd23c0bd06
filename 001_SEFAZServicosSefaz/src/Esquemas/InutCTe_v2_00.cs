/*
 * Reads an inutCTe request only as far as the Id attribute of infInut; no other element is mapped.
 */
using System.Xml.Serialization;

namespace InutCTe_v2_00
{
    /// <summary>
    /// Pedido de inutilização de numeração do CT-e (inutCTe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("inutCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TInutCTe
    {
        public TInutCTeInfInut infInut { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TInutCTeInfInut
    {
        /// <summary>
        /// Stays null when the input infInut has no Id attribute, and infInut is null when absent.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }
    }
}
