using System.Xml.Serialization;

namespace ConsReciCTe_v3_00
{
    /// <summary>
    /// Pedido de retorno do lote de CT-e (consReciCTe); lido só para nomear os arquivos pelo recibo.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("consReciCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TConsReciCTe
    {
        public string nRec { get; set; }
    }
}
