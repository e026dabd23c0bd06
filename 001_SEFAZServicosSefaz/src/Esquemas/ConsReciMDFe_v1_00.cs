using System.Xml.Serialization;

namespace ConsReciMDFe_v1_00
{
    /// <summary>
    /// Pedido de retorno do lote de MDF-e (consReciMDFe); lido só para nomear os arquivos pelo recibo.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("consReciMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TConsReciMDFe
    {
        public string nRec { get; set; }
    }
}
