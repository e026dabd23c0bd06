using System.Xml.Serialization;

namespace ConSitMDFe_v1_00
{
    /// <summary>
    /// Pedido de consulta da situação do MDF-e (consSitMDFe); lido só pela chave de acesso.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("consSitMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TConsSitMDFe
    {
        public string chMDFe { get; set; }
    }
}
