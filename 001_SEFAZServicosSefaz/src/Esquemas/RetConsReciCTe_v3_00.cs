using System.Xml;
using System.Xml.Serialization;

namespace RetConsReciCTe_v3_00
{
    /// <summary>
    /// Retorno do processamento do lote de CT-e (retConsReciCTe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retConsReciCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetConsReciCTe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        /// <summary>
        /// O protCTe como veio, para entrar no documento processado sem perder nada.
        /// </summary>
        [XmlAnyElement("protCTe", Namespace = "http://www.portalfiscal.inf.br/cte")]
        public XmlElement[] protCTe { get; set; }
    }
}
