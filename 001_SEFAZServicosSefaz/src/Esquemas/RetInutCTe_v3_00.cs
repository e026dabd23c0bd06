/*
 * Maps retInutCTe 3.00 in full for reading and writing again: the versao attribute, the xmldsig
 * Signature, and infInut with the range nCTIni to nCTFin, the protocol data and its Id attribute.
 * Every field is a string, so no value is converted on either side.
 */
using System.Xml;
using System.Xml.Serialization;

namespace RetInutCTe_v3_00
{
    /// <summary>
    /// Retorno da inutilização do CT-e (retInutCTe); serializado de novo no procInutCTe, por isso
    /// com todos os elementos.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retInutCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class retInutCTe
    {
        public retInutCTeInfInut infInut { get; set; }

        /// <summary>
        /// XmlAnyElement keeps the Signature as a raw XmlElement, so its children are written back
        /// as they were read, with no typed model to keep in step.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class retInutCTeInfInut
    {
        public string tpAmb { get; set; }
        public string verAplic { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string cUF { get; set; }
        public string ano { get; set; }
        public string CNPJ { get; set; }
        public string mod { get; set; }
        public string serie { get; set; }
        public string nCTIni { get; set; }
        public string nCTFin { get; set; }
        public string dhRecbto { get; set; }
        public string nProt { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }
}
