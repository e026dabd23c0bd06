/*
 * Reads a procEventoNFe taken from a distribution docZip. XmlSerializer walks the root down to
 * evento and then infEvento, which keeps the author's CNPJ or CPF, the key, the event time, the
 * event type and the sequence as raw strings, with no parsing.
 */
using System.Xml.Serialization;

namespace ProcEventoNFe_v4_00
{
    /// <summary>
    /// procEventoNFe recebido na distribuição (docZip); só é lido.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("procEventoNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProcEvento
    {
        public TEvento evento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEvento
    {
        public TEventoInfEvento infEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEvento
    {
        /// <summary>
        /// The serializer fills Item from whichever of CNPJ or CPF appears and records that element
        /// in ItemElementName.
        /// </summary>
        [XmlElement("CNPJ")]
        [XmlElement("CPF")]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        public string chNFe { get; set; }

        public string dhEvento { get; set; }

        public string tpEvento { get; set; }

        public string nSeqEvento { get; set; }
    }

    /// <summary>
    /// The member names must match the element names CNPJ and CPF, because XmlChoiceIdentifier maps
    /// the elements through these names.
    /// </summary>
    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }
}
