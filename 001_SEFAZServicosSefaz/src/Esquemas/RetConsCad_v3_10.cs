using System.Xml.Serialization;

namespace RetConsCad_v3_10
{
    /// <summary>
    /// Retorno da consulta cadastro (retConsCad); a situação vem dentro de infCons.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsCad", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetConsCad
    {
        public TRetConsCadInfCons infCons { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetConsCadInfCons
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
    }
}
