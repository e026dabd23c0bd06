/*
 * Builds the recipient-manifestation lot: the root holds versao, idLote and one evento per array
 * entry, and the enums limit body, environment and event type to fixed codes.
 */
using System.Xml;
using System.Xml.Serialization;

namespace EnvConfRecebto_v4_00
{
    /// <summary>
    /// Lote de eventos da manifestação do destinatário (210200, 210210, 210220, 210240), montado pelo programa.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("envEvento", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEnvEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public string idLote { get; set; }

        /// <summary>
        /// There is no wrapper element, so each entry becomes its own evento directly under
        /// envEvento; a null array writes none.
        /// </summary>
        [XmlElement("evento")]
        public TEvento[] evento { get; set; }
    }

    /// <summary>
    /// O evento é assinado à parte e lido de volta; Signature guarda a assinatura nessa volta.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TEventoInfEvento infEvento { get; set; }

        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEvento
    {
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// 91 is the only member and the default, so an unset cOrgao is written as 91.
        /// </summary>
        public TCOrgaoIBGE cOrgao { get; set; }

        /// <summary>
        /// Item1 writes 1 and Item2 writes 2; Item1 is also the default, so an unset tpAmb is sent
        /// as 1.
        /// </summary>
        public TAmb tpAmb { get; set; }

        /// <summary>
        /// ItemElementName picks the tag: CNPJ, the default 0, writes a CNPJ element, and CPF
        /// writes a CPF element, both holding Item's text.
        /// </summary>
        [XmlElement("CNPJ")]
        [XmlElement("CPF")]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        public string chNFe { get; set; }

        public string dhEvento { get; set; }

        /// <summary>
        /// An unset tpEvento is Item210200, written as 210200.
        /// </summary>
        public TEventoInfEventoTpEvento tpEvento { get; set; }

        public string nSeqEvento { get; set; }

        public string verEvento { get; set; }

        public TEventoInfEventoDetEvento detEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEventoDetEvento
    {
        /// <summary>
        /// The only member writes versao="1.00", also when left unset.
        /// </summary>
        [XmlAttribute]
        public TEventoInfEventoDetEventoVersao versao { get; set; }

        /// <summary>
        /// Nothing ties this to tpEvento; the caller sets both, e.g. Item210220 in each gives
        /// 210220 with "Desconhecimento da Operacao".
        /// </summary>
        public TEventoInfEventoDetEventoDescEvento descEvento { get; set; }

        /// <summary>
        /// A null xJust is left out, so an event without justification carries only descEvento.
        /// </summary>
        public string xJust { get; set; }
    }

    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }

    public enum TAmb
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2
    }

    public enum TCOrgaoIBGE
    {
        [XmlEnum("91")] Item91
    }

    public enum TEventoInfEventoTpEvento
    {
        [XmlEnum("210200")] Item210200,
        [XmlEnum("210210")] Item210210,
        [XmlEnum("210220")] Item210220,
        [XmlEnum("210240")] Item210240
    }

    public enum TEventoInfEventoDetEventoVersao
    {
        [XmlEnum("1.00")] Item100
    }

    public enum TEventoInfEventoDetEventoDescEvento
    {
        [XmlEnum("Confirmacao da Operacao")] Item210200,
        [XmlEnum("Ciencia da Operacao")] Item210210,
        [XmlEnum("Desconhecimento da Operacao")] Item210220,
        [XmlEnum("Operacao nao Realizada")] Item210240
    }
}
