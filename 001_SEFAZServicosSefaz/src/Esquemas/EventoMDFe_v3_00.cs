/*
 * Reads a signed MDF-e event: the root versao, then infEvento with its Id attribute, the MDF-e
 * access key and the detail, whose content stays a raw XmlElement next to its versaoEvento
 * attribute.
 */
using System.Xml;
using System.Xml.Serialization;

namespace EventoMDFe_v3_00
{
    /// <summary>
    /// Evento do MDF-e (eventoMDFe) assinado pelo chamador.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("eventoMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TEvento
    {
        public TEventoInfEvento infEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TEventoInfEvento
    {
        public string chMDFe { get; set; }
        /// <summary>
        /// Only chMDFe, detEvento and Id are mapped; any other child of infEvento is skipped by
        /// XmlSerializer on reading, so it is not kept in this object.
        /// </summary>
        public TEventoInfEventoDetEvento detEvento { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TEventoInfEventoDetEvento
    {
        /// <summary>
        /// O conteúdo do evento (evCancMDFe, evEncMDFe, evIncCondutorMDFe...), guardado como veio.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Any { get; set; }

        [XmlAttribute]
        public string versaoEvento { get; set; }
    }
}
