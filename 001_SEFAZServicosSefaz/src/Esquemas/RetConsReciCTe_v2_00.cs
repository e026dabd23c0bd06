using System.Xml.Serialization;

namespace RetConsReciCTe_v2_00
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

        [XmlElement("protCTe")]
        public TProtCTe[] protCTe { get; set; }
    }

    /// <summary>
    /// Protocolo de um CT-e (protCTe), também na consulta da situação.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TProtCTe
    {
        public TProtCTeInfProt infProt { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TProtCTeInfProt
    {
        public string chCTe { get; set; }
        public string nProt { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
    }
}
