using System.Xml.Serialization;

namespace EnviCTe_v3_00
{
    /// <summary>
    /// Lote de CT-e (enviCTe); lido só pelo número do lote.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("enviCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TEnviCTe
    {
        public string idLote { get; set; }
    }
}
