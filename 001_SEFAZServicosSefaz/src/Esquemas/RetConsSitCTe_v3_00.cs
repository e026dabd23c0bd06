using System.Xml;
using System.Xml.Serialization;

namespace RetConsSitCTe_v3_00
{
    /// <summary>
    /// Retorno da consulta da situação do CT-e (retConsSitCTe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retConsSitCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetConsSitCTe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        /// <summary>
        /// O protCTe como veio, como no retorno do recibo.
        /// </summary>
        [XmlAnyElement("protCTe", Namespace = "http://www.portalfiscal.inf.br/cte")]
        public XmlElement protCTe { get; set; }
    }
}
