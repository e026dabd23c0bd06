using System.Xml;
using System.Xml.Serialization;

namespace RetCTeOS_v3_00
{
    /// <summary>
    /// Retorno da recepção do CT-e OS (retCTeOS).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retCTeOS", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetCTeOS
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        /// <summary>
        /// O protCTe como veio, para entrar no documento processado sem perder nada.
        /// </summary>
        [XmlAnyElement("protCTe", Namespace = "http://www.portalfiscal.inf.br/cte")]
        public XmlElement protCTe { get; set; }
    }
}
