using System.Xml;
using System.Xml.Serialization;

namespace ProcMDFe_v3_00
{
    /// <summary>
    /// MDF-e com o seu protocolo (mdfeProc 3.00). MDFe e protMDFe vazios só dão os lugares que o texto
    /// assinado e o protocolo ocupam depois.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("mdfeProc", Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class mdfeProc
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TMDFe MDFe { get; set; }

        public TProtMDFe protMDFe { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TMDFe
    {
    }

    /// <summary>
    /// Protocolo de autorização. É lido e gravado sozinho com a raiz TProtMDFe, por isso guarda todos os
    /// elementos do protocolo.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TProtMDFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TProtMDFeInfProt infProt { get; set; }

        public TProtMDFeInfFisco infFisco { get; set; }

        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TProtMDFeInfProt
    {
        [XmlAttribute]
        public string Id { get; set; }

        public string tpAmb { get; set; }

        public string verAplic { get; set; }

        public string chMDFe { get; set; }

        public string dhRecbto { get; set; }

        public string nProt { get; set; }

        [XmlElement(DataType = "base64Binary")]
        public byte[] digVal { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TProtMDFeInfFisco
    {
        public string cMsg { get; set; }

        public string xMsg { get; set; }
    }
}
