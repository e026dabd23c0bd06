/*
 * Maps retConsSitNFe 4.00 for XmlSerializer, both to read it and to write it out again. The root
 * holds the status fields, an optional authorization protocol, a raw retCancNFe and any
 * procEventoNFe entries, each pairing a signed event with its return. Signatures and event details
 * stay as XmlElement, so writing the object back emits them as they were read. TAmb types tpAmb on
 * the root and on infProt, while the event classes keep tpAmb as a string.
 */
using System.Xml;
using System.Xml.Serialization;

namespace RetConsSitNFe_v4_00
{
    /// <summary>
    /// Retorno da consulta da situação da NF-e (retConsSitNFe 4.00). É gravado de novo (o procEventoNFe do
    /// cancelamento é tirado dessa gravação), por isso guarda todos os elementos, as assinaturas incluídas.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsSitNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetConsSitNFe
    {
        /// <summary>
        /// XmlSerializer writes elements in declaration order, so reordering these properties
        /// changes the rewritten XML.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; }

        /// <summary>
        /// Only the text "1" or "2" maps to TAmb. Any other value makes deserialization fail.
        /// </summary>
        public TAmb tpAmb { get; set; }

        public string verAplic { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string cUF { get; set; }

        public string dhRecbto { get; set; }

        public string chNFe { get; set; }

        public TProtNFe protNFe { get; set; }

        /// <summary>
        /// Only an element with this exact name and namespace binds here. It is kept whole and not
        /// mapped.
        /// </summary>
        [XmlAnyElement("retCancNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
        public XmlElement retCancNFe { get; set; }

        /// <summary>
        /// Each repeated procEventoNFe sibling becomes one array entry, with no wrapper element.
        /// </summary>
        [XmlElement("procEventoNFe")]
        public TProcEvento[] procEventoNFe { get; set; }
    }

    /// <summary>
    /// Protocolo de autorização. É gravado sozinho com a raiz TProtNFe e lido como ProcNFe_v4_00.TProtNFe.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProtNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TProtNFeInfProt infProt { get; set; }

        /// <summary>
        /// The XML signature is kept as an element, so writing the protocol back reproduces it.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProtNFeInfProt
    {
        [XmlAttribute]
        public string Id { get; set; }

        public TAmb tpAmb { get; set; }

        public string verAplic { get; set; }

        public string chNFe { get; set; }

        public string dhRecbto { get; set; }

        public string nProt { get; set; }

        /// <summary>
        /// The base64 text is decoded to bytes when read and encoded again when written.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] digVal { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string cMsg { get; set; }

        public string xMsg { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProcEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TEvento evento { get; set; }

        public TRetEvento retEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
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
        /// CNPJ and CPF are separate strings instead of a choice. A null string is left out on
        /// write, so only the one that was read comes back out.
        /// </summary>
        public string CNPJ { get; set; }

        public string CPF { get; set; }

        public string chNFe { get; set; }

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
        /// Holds every child element of detEvento in document order. Text nodes directly under
        /// detEvento are not captured.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEvento
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TRetEventoInfEvento infEvento { get; set; }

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

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string chNFe { get; set; }

        public string tpEvento { get; set; }

        public string xEvento { get; set; }

        public string nSeqEvento { get; set; }

        public string cOrgaoAutor { get; set; }

        public string CNPJDest { get; set; }

        public string CPFDest { get; set; }

        public string emailDest { get; set; }

        public string dhRegEvento { get; set; }

        public string nProt { get; set; }

        /// <summary>
        /// Each repeated chNFePend element becomes one array entry.
        /// </summary>
        [XmlElement("chNFePend")]
        public string[] chNFePend { get; set; }
    }

    /// <summary>
    /// The XmlEnum text is what appears in the XML, so renaming the members does not change the
    /// output.
    /// </summary>
    public enum TAmb
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2
    }
}
