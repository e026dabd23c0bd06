/*
 * Reads the MDF-e lot reception reply in the mdfe namespace. cStat and xMotivo sit at the root and
 * nRec sits inside infRec; other elements of the reply have no property.
 */
using System.Xml.Serialization;

namespace RetEnviMDFe_v1_00
{
    /// <summary>
    /// Retorno da recepção do lote de MDF-e (retEnviMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retEnviMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetEnviMDFe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public TRetEnviMDFeInfRec infRec { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TRetEnviMDFeInfRec
    {
        public string nRec { get; set; }
    }
}
