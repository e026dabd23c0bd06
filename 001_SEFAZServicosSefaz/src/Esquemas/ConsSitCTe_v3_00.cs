using System.Xml.Serialization;

namespace ConsSitCTe_v3_00
{
    /// <summary>
    /// Pedido de consulta da situação do CT-e (consSitCTe); lido só pela chave de acesso.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("consSitCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TConsSitCTe
    {
        public string chCTe { get; set; }
    }
}
