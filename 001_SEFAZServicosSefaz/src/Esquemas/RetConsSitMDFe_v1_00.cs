using System.Xml;
using System.Xml.Serialization;

namespace RetConsSitMDFe_v1_00
{
    /// <summary>
    /// Retorno da consulta da situação do MDF-e (retConsSitMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retConsSitMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetConsSitMDFe
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public ProcMDFe_v3_00.TProtMDFe protMDFe { get; set; }
    }

    /// <summary>
    /// Evento do MDF-e (eventoMDFe); usado no cancelamento, encerramento e inclusão de condutor da versão 1.00.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("eventoMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TEvento
    {
        public TEventoInfEvento infEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TEventoInfEvento
    {
        public string chMDFe { get; set; }
        public TEventoInfEventoDetEvento detEvento { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TEventoInfEventoDetEvento
    {
        /// <summary>
        /// O conteúdo do evento (evCancMDFe, evEncMDFe, evIncCondutorMDFe...), guardado como veio.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Any { get; set; }

        [XmlAttribute]
        public string versaoEvento { get; set; }
    }

    /// <summary>
    /// Retorno do evento do MDF-e (retEventoMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("retEventoMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TRetEvento
    {
        public TRetEventoInfEvento infEvento { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    public class TRetEventoInfEvento
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string nProt { get; set; }
    }
}
