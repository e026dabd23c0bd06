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
    }
}
