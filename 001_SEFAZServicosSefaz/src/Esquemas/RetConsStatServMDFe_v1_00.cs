using System.Xml.Serialization;

namespace RetConsStatServMDFe_v1_00
{
    /// <summary>
    /// Retorno da consulta do status do serviço do MDF-e (retConsStatServMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retConsStatServMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetConsStatServ
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
    }
}
