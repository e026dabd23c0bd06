/*
 * Describes the consReciMDFe request for XmlSerializer: environment and receipt number as child
 * elements, version as a root attribute.
 */
using System.Xml.Serialization;
using SEFAZ.Servicos.Classes.Utils;

namespace ConsReciMDFe_v3_00
{
    /// <summary>
    /// Pedido de retorno do lote de MDF-e (consReciMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("consReciMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TConsReciMDFe
    {
        /// <summary>
        /// Elements are written in property order, tpAmb before nRec.
        /// </summary>
        public TipoAmbiente tpAmb { get; set; }
        public string nRec { get; set; }

        /// <summary>
        /// Serialized as an attribute of consSitMDFe's sibling root consReciMDFe, not as a child
        /// element; a null value is left out.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; }
    }
}
