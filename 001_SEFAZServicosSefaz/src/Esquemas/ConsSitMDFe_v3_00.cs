/*
 * Describes the consSitMDFe request: environment, service text and access key as child elements,
 * with the version as an attribute on the root.
 */
using System.Xml.Serialization;
using SEFAZ.Servicos.Classes.Utils;

namespace ConsSitMDFe_v3_00
{
    /// <summary>
    /// Pedido de consulta da situação do MDF-e (consSitMDFe).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/mdfe")]
    [XmlRoot("consSitMDFe", Namespace = "http://www.portalfiscal.inf.br/mdfe", IsNullable = false)]
    public class TConsSitMDFe
    {
        public TipoAmbiente tpAmb { get; set; }
        /// <summary>
        /// Plain text here, unlike the enum-typed xServ of the NF-e request; a null value is not
        /// written.
        /// </summary>
        public string xServ { get; set; }
        public string chMDFe { get; set; }

        /// <summary>
        /// Written as an attribute of consSitMDFe.
        /// </summary>
        [XmlAttribute]
        public string versao { get; set; }
    }
}
