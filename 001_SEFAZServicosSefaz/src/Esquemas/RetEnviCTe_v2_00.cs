/*
 * XmlSerializer mapping of the CT-e 2.00 lot reception reply. Only cStat, xMotivo and nRec inside
 * infRec have properties, so any other element of the reply is not kept after reading.
 */
using System.Xml.Serialization;

namespace RetEnviCTe_v2_00
{
    /// <summary>
    /// Retorno da recepção do lote de CT-e (retEnviCte).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retEnviCte", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetEnviCTe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public TRetEnviCTeInfRec infRec { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TRetEnviCTeInfRec
    {
        public string nRec { get; set; }
    }
}
