using System.Xml.Serialization;

namespace RetConsStatServCTe_v2_00
{
    /// <summary>
    /// Retorno da consulta do status do serviço do CT-e (retConsStatServCte).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retConsStatServCte", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetConsStatServ
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
    }
}
