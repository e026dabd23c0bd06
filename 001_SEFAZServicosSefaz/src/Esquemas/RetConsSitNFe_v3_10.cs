using System.Xml.Serialization;

namespace RetConsSitNFe_v3_10
{
    /// <summary>
    /// Retorno da consulta do protocolo da NF-e (retConsSitNFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsSitNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetConsSitNFe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public ProcNFe_v4_00.TProtNFe protNFe { get; set; }
    }
}
