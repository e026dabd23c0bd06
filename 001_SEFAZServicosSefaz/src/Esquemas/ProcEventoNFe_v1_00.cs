/*
 * Holds the signed evento and the retEvento answer side by side under procEventoNFe. Every field
 * is a string, so values read are written back as the same text, and each Signature element is
 * carried through untouched as an XmlElement.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ProcEventoNFe_v1_00
{
    /// <summary>
    /// Evento com o seu registro (procEventoNFe 1.00). É lido e gravado de novo, por isso guarda todos os
    /// elementos do documento, as assinaturas incluídas.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("procEventoNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProcEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        /// <summary>
        /// Written as evento, then retEvento; a null member is left out.
        /// </summary>
        public TEvento evento { get; set; }

        public TRetEvento retEvento { get; set; }
    }

    /// <summary>
    /// Sozinho é gravado com a raiz TEvento, como EnvConfRecebto_v1_00.TEvento.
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

        public string cOrgao { get; set; }

        public string tpAmb { get; set; }

        /// <summary>
        /// CNPJ and CPF are separate strings; a null one is not written, so setting only one gives
        /// only that tag.
        /// </summary>
        public string CNPJ { get; set; }

        public string CPF { get; set; }

        public string chNFe { get; set; }

        /// <summary>
        /// Kept as text rather than DateTime, so its format and offset are not rewritten on the way
        /// back out.
        /// </summary>
        public string dhEvento { get; set; }

        public string tpEvento { get; set; }

        public string nSeqEvento { get; set; }

        public string verEvento { get; set; }

        public TEventoInfEventoDetEvento detEvento { get; set; }
    }

    /// <summary>
    /// Os elementos do detalhe são guardados como vieram, na mesma ordem, para que a assinatura continue valendo.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEventoDetEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        /// <summary>
        /// Captures every child of detEvento in input order, and serialization writes them back in
        /// that order.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    /// <summary>
    /// Sozinho é gravado com a raiz TRetEvento, como RetEnvEvento_v1_00.TRetEvento.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TRetEventoInfEvento infEvento { get; set; }

        /// <summary>
        /// Only a Signature element in the xmldsig namespace binds here; a null value writes
        /// nothing.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEventoInfEvento
    {
        [XmlAttribute]
        public string Id { get; set; }

        public string tpAmb { get; set; }

        public string verAplic { get; set; }

        public string cOrgao { get; set; }

        /// <summary>
        /// cStat and xMotivo stay text; nothing here parses or checks the status code.
        /// </summary>
        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string chNFe { get; set; }

        public string tpEvento { get; set; }

        public string xEvento { get; set; }

        public string nSeqEvento { get; set; }

        public string cOrgaoAutor { get; set; }

        /// <summary>
        /// CNPJDest, CPFDest and emailDest are optional; each is written only when not null.
        /// </summary>
        public string CNPJDest { get; set; }

        public string CPFDest { get; set; }

        public string emailDest { get; set; }

        public string dhRegEvento { get; set; }

        public string nProt { get; set; }

        /// <summary>
        /// No wrapper: each entry is its own chNFePend element inside infEvento; a null or empty
        /// array writes none.
        /// </summary>
        [XmlElement("chNFePend")]
        public string[] chNFePend { get; set; }
    }
}
