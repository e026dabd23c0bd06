using System.Xml;
using System.Xml.Serialization;

namespace RetConsReciMDFe_v3_00
{
    /// <summary>
    /// Retorno do processamento do lote de MDF-e (retConsReciMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retConsReciMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetConsReciMDFe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        /// <summary>
        /// O protMDFe como veio, para entrar no documento processado sem perder nada.
        /// </summary>
        [XmlAnyElement("protMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe")]
        public XmlElement protMDFe { get; set; }
    }
}
