/*
 * Describes the consSitNFe 4.00 request: versao goes on the root as an attribute, then tpAmb,
 * xServ and chNFe follow as child elements.
 */
using System.Xml.Serialization;
using SEFAZ.Servicos.Classes.Utils;

namespace ConsSitNFe_v4_00
{
    /// <summary>
    /// Pedido de consulta da situação da NF-e pela chave (consSitNFe 4.00).
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consSitNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TConsSitNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TipoAmbiente tpAmb { get; set; }

        /// <summary>
        /// CONSULTAR is the only member and also the default value 0, so xServ is written as
        /// CONSULTAR even when never set.
        /// </summary>
        public TConsSitNFeXServ xServ { get; set; }

        public string chNFe { get; set; }
    }

    public enum TConsSitNFeXServ
    {
        CONSULTAR
    }
}
