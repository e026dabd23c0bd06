using System.Xml.Serialization;

namespace EnviMDFe_v1_00
{
    /// <summary>
    /// Lote de MDF-e (enviMDFe); lido só pelo número do lote.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("enviMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TEnviMDFe
    {
        public string idLote { get; set; }
    }
}
