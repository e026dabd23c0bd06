using System.Xml;
using System.Xml.Serialization;

namespace RetConsSitMDFe_v3_00
{
    /// <summary>
    /// Retorno da consulta da situação do MDF-e (retConsSitMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retConsSitMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetConsSitMDFe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        /// <summary>
        /// O protMDFe como veio, como no retorno do recibo.
        /// </summary>
        [XmlAnyElement("protMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe")]
        public XmlElement protMDFe { get; set; }
    }
}
