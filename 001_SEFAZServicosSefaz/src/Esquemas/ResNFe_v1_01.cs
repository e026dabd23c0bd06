using System.Xml.Serialization;

namespace ResNFe_v1_01
{
    /// <summary>
    /// Resumo da NF-e recebido na distribuição (docZip); só é lido.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("resNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class resNFe
    {
        public string chNFe { get; set; }

        [XmlElement("CNPJ")]
        [XmlElement("CPF")]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        public string xNome { get; set; }

        public string IE { get; set; }

        public string dhEmi { get; set; }

        public resNFeTpNF tpNF { get; set; }

        public string vNF { get; set; }

        public string dhRecbto { get; set; }

        public resNFeCSitNFe cSitNFe { get; set; }
    }

    public enum ItemChoiceType
    {
        CNPJ,
        CPF
    }

    public enum resNFeTpNF
    {
        [XmlEnum("0")] Item0,
        [XmlEnum("1")] Item1
    }

    /// <summary>
    /// Situação da NF-e: 1 autorizada, 2 denegada, 3 cancelada. O código compara Item0 com autorizada e
    /// Item1 com denegada, por isso os nomes vêm um abaixo do valor.
    /// </summary>
    public enum resNFeCSitNFe
    {
        [XmlEnum("1")] Item0,
        [XmlEnum("2")] Item1,
        [XmlEnum("3")] Item2
    }
}
