using System.Xml.Serialization;

namespace RetDistDFeInt_v1_01
{
    /// <summary>
    /// Retorno da distribuição (retDistDFeInt): situação, ultNSU/maxNSU e o lote de docZip.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retDistDFeInt", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class retDistDFeInt
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string ultNSU { get; set; }
        public string maxNSU { get; set; }
        public retDistDFeIntLoteDistDFeInt loteDistDFeInt { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retDistDFeIntLoteDistDFeInt
    {
        [XmlElement("docZip")]
        public retDistDFeIntLoteDistDFeIntDocZip[] docZip { get; set; }
    }

    /// <summary>
    /// Um documento do lote: o conteúdo é o XML em gzip, codificado em base64.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class retDistDFeIntLoteDistDFeIntDocZip
    {
        [XmlAttribute]
        public string NSU { get; set; }

        [XmlAttribute]
        public string schema { get; set; }

        [XmlText(DataType = "base64Binary")]
        public byte[] Value { get; set; }
    }
}
