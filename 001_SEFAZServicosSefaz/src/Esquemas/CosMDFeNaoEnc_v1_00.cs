using System.Xml.Serialization;

namespace CosMDFeNaoEnc_v1_00
{
    /// <summary>
    /// Pedido de consulta dos MDF-e não encerrados (consMDFeNaoEnc); lido só pelo CNPJ.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("consMDFeNaoEnc", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TConsMDFeNaoEnc
    {
        public string CNPJ { get; set; }
    }
}
