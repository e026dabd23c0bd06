using System.Xml.Serialization;

namespace RetCosMDFeNaoEnc_v1_00
{
    /// <summary>
    /// Retorno da consulta dos MDF-e não encerrados (retConsMDFeNaoEnc).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retConsMDFeNaoEnc", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetConsMDFeNaoEnc
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        /// <summary>
        /// Os MDF-e ainda abertos, como na versão 3.00.
        /// </summary>
        [XmlElement("infMDFe")]
        public RetConsMDFeNaoEnc_v3_00.TRetConsMDFeNaoEncInfMDFe[] infMDFe { get; set; }
    }
}
