/*
 * Reads a signed CT-e event: the root versao, then infEvento with its Id attribute, the access key
 * and the detail, whose content stays a raw XmlElement beside its versaoEvento attribute.
 */
using System.Xml;
using System.Xml.Serialization;

namespace EventoCTe_v3_00
{
    /// <summary>
    /// Evento do CT-e (eventoCTe) assinado pelo chamador.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("eventoCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TEvento
    {
        public TEventoInfEvento infEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TEventoInfEvento
    {
        public string chCTe { get; set; }
        /// <summary>
        /// Only chCTe, detEvento and Id are mapped; other children of infEvento are skipped by
        /// XmlSerializer when reading and are not stored.
        /// </summary>
        public TEventoInfEventoDetEvento detEvento { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TEventoInfEventoDetEvento
    {
        /// <summary>
        /// O conteúdo do evento (evCancCTe, evCCeCTe...), guardado como veio.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Any { get; set; }

        [XmlAttribute]
        public string versaoEvento { get; set; }
    }
}
