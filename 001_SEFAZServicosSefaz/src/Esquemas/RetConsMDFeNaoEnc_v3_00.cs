using System.Xml.Serialization;

namespace RetConsMDFeNaoEnc_v3_00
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

        [XmlElement("infMDFe")]
        public TRetConsMDFeNaoEncInfMDFe[] infMDFe { get; set; }
    }

    /// <summary>
    /// Um MDF-e ainda aberto: a chave e o protocolo, para encerrá-lo.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TRetConsMDFeNaoEncInfMDFe
    {
        public string chMDFe { get; set; }
        public string nProt { get; set; }
    }
}
