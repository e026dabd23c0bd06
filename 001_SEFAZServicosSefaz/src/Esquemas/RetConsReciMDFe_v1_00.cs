using System.Xml.Serialization;

namespace RetConsReciMDFe_v1_00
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
        /// O protocolo do MDF-e; o protMDFe é o mesmo da versão 3.00.
        /// </summary>
        public ProcMDFe_v3_00.TProtMDFe protMDFe { get; set; }
    }
}
