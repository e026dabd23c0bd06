using System.Xml.Serialization;

namespace ConsMDFeNaoEnc_v3_00
{
    /// <summary>
    /// Pedido de consulta dos MDF-e não encerrados (consMDFeNaoEnc); lido só pelo CNPJ/CPF.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("consMDFeNaoEnc", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TConsMDFeNaoEnc
    {
        /// <summary>
        /// CNPJ ou CPF do emitente; ItemElementName diz qual dos dois veio.
        /// </summary>
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }
}
