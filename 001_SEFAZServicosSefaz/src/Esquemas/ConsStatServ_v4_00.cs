/*
 * Describes the consStatServ 4.00 request: a version attribute on the root, then environment,
 * state code and service as elements.
 */
using System.Xml.Serialization;
using SEFAZ.Servicos.Classes.Utils;

namespace ConsStatServ_v4_00
{
    /// <summary>
    /// Pedido de consulta do status do serviço (consStatServ 4.00).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consStatServ", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TConsStatServ
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        public Estado cUF { get; set; }

        /// <summary>
        /// STATUS is the only member and the default value 0, so an unset xServ still serializes as
        /// STATUS.
        /// </summary>
        public TConsStatServXServ xServ { get; set; }
    }

    public enum TConsStatServXServ
    {
        STATUS
    }
}
