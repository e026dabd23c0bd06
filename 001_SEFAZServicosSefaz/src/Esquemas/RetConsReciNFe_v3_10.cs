using System.Xml.Serialization;

namespace RetConsReciNFe_v3_10
{
    /// <summary>
    /// Retorno da consulta do recibo do lote (retConsReciNFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsReciNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetConsReciNFe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        /// <summary>
        /// Os protocolos do lote; o protNFe é o mesmo da versão 4.00.
        /// </summary>
        [XmlElement("protNFe")]
        public ProcNFe_v4_00.TProtNFe[] protNFe { get; set; }
    }
}
