using System.Xml.Serialization;

namespace RetConsNFeDest_v1_01
{
    /// <summary>
    /// Retorno da consulta das NF-e destinadas (retConsNFeDest).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsNFeDest", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetConsNFeDest
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string ultNSU { get; set; }

        [XmlElement("ret")]
        public TRetConsNFeDestRet[] ret { get; set; }
    }

    /// <summary>
    /// Um documento achado; do resumo (resNFe) basta a chave para ir adiante.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetConsNFeDestRet
    {
        public TRetConsNFeDestRetResNFe resNFe { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetConsNFeDestRetResNFe
    {
        public string chNFe { get; set; }
    }
}
