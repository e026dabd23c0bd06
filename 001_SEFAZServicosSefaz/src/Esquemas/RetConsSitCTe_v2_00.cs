using System.Xml;
using System.Xml.Serialization;

namespace RetConsSitCTe_v2_00
{
    /// <summary>
    /// Retorno da consulta da situação do CT-e (retConsSitCTe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retConsSitCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetConsSitCTe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public RetConsReciCTe_v2_00.TProtCTe protCTe { get; set; }
    }

    /// <summary>
    /// Evento do CT-e (eventoCTe); usado no cancelamento e na carta de correção da versão 2.00.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("eventoCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TEvento
    {
        public TEventoInfEvento infEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TEventoInfEvento
    {
        public string chCTe { get; set; }
        public TEventoInfEventoDetEvento detEvento { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TEventoInfEventoDetEvento
    {
        /// <summary>
        /// O conteúdo do evento (evCancCTe, evCCeCTe...), guardado como veio.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Any { get; set; }

        [XmlAttribute]
        public string versaoEvento { get; set; }
    }

    /// <summary>
    /// Retorno do evento do CT-e (retEventoCTe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    [XmlRoot("retEventoCTe", Namespace = "http://www.portalfiscal.inf.br/cte", IsNullable = false)]
    public class TRetEvento
    {
        public TRetEventoInfEvento infEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/cte")]
    public class TRetEventoInfEvento
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }
}
