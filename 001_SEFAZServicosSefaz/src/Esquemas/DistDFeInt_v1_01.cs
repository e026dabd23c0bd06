using System.Xml.Serialization;
using SEFAZ.Servicos.Classes.Utils;

namespace DistDFeInt_v1_01
{
    /// <summary>
    /// Pedido de distribuição de documentos de interesse (distDFeInt): tpAmb, cUFAutor, o CNPJ do
    /// interessado e a escolha entre distNSU (tudo depois de um NSU) e consChNFe (uma chave).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("distDFeInt", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class distDFeInt
    {
        public TipoAmbiente tpAmb { get; set; }

        public Estado cUFAutor { get; set; }

        // O nome do elemento (CNPJ) vem de ItemElementName.
        [XmlElement("CNPJ", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        [XmlElement("consChNFe", typeof(distDFeIntConsChNFe))]
        [XmlElement("distNSU", typeof(distDFeIntDistNSU))]
        public object Item1 { get; set; }

        [XmlAttribute]
        public TVerDistDFe versao { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class distDFeIntConsChNFe
    {
        public string chNFe { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class distDFeIntDistNSU
    {
        public string ultNSU { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        CNPJ
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TVerDistDFe
    {
        [XmlEnum("1.00")] Item100
    }
}
