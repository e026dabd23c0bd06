using System.Xml.Serialization;

namespace ProcInutNFe_v4_00
{
    /// <summary>
    /// Inutilização com o seu retorno (procInutNFe 4.00). Só a raiz com a versão é gravada daqui; o
    /// conteúdo é trocado pelo pedido assinado e pelo retorno.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("procInutNFe", Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProcInutNFe
    {
        [XmlAttribute]
        public string versao { get; set; }

        public TInutNFe inutNFe { get; set; }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TInutNFe
    {
    }
}
