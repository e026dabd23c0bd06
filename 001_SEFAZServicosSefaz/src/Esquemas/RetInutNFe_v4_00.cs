/*
 * Maps retInutNFe 4.00 for reading and writing back. It holds versao, the Signature as a raw
 * element, and infInut with its Id, the range nNFIni to nNFFin and the protocol, giving each
 * element of the signed reply a property.
 */
using System.Xml;
using System.Xml.Serialization;

namespace RetInutNFe_v4_00
{
    /// <summary>
    /// Retorno da inutilização (retInutNFe 4.00). É gravado de novo dentro do procInutNFe, por isso guarda
    /// todos os elementos do documento, a assinatura incluída.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retInutNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetInutNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TRetInutNFeInfInut infInut { get; set; }

        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetInutNFeInfInut
    {
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// tpAmb is read through TAmb, where "1" and "2" map to Item1 and Item2. Unlike the string
        /// fields, any other text makes deserialization throw.
        /// </summary>
        public TAmb tpAmb { get; set; }

        public string verAplic { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string cUF { get; set; }

        public string ano { get; set; }

        public string CNPJ { get; set; }

        /// <summary>
        /// CNPJ and CPF both have properties. A null one is left out when serialized, so only the
        /// ones that were read come back.
        /// </summary>
        public string CPF { get; set; }

        public string mod { get; set; }

        public string serie { get; set; }

        public string nNFIni { get; set; }

        public string nNFFin { get; set; }

        public string dhRecbto { get; set; }

        public string nProt { get; set; }
    }

    public enum TAmb
    {
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2
    }
}
