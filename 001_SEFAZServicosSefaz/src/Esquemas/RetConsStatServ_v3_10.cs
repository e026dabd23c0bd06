using System.Xml.Serialization;

namespace RetConsStatServ_v3_10
{
    /// <summary>
    /// Retorno da consulta do status do serviço (retConsStatServ).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsStatServ", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetConsStatServ
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
    }
}
