using SEFAZ.Servicos.Classes.Utils;

namespace BLL.SEFAZ.CTe
{
    /// <summary>
    /// Pedidos de consulta do CT-e 3.00, escritos direto como texto.
    /// </summary>
    public class GeraConsultaCTe_v3_00
    {
        private const string NamespaceCTe = "http://www.portalfiscal.inf.br/cte";

        /// <summary>
        /// Pedido de consulta da situação do CT-e pela chave de acesso (consSitCTe).
        /// </summary>
        public static string GeraArquivoXmlConsultaChave(string chave, ConfiguracaoServicoCTe config)
        {
            var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.CteConsultaProtocolo, config.VersaoCteConsultaProtocolo);
            return "<consSitCTe versao=\"" + versao + "\" xmlns=\"" + NamespaceCTe + "\"><tpAmb>" + (int)config.tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chCTe>" + chave + "</chCTe></consSitCTe>";
        }

        /// <summary>
        /// Pedido do resultado do processamento do lote pelo número do recibo (consReciCTe).
        /// </summary>
        public static string GeraArquivoXmlConsultaRecibo(string recibo, ConfiguracaoServicoCTe config)
        {
            var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.CteRetRecepcao, config.VersaoCteRetRecepcao);
            return "<consReciCTe versao=\"" + versao + "\" xmlns=\"" + NamespaceCTe + "\"><tpAmb>" + (int)config.tpAmb + "</tpAmb><nRec>" + recibo + "</nRec></consReciCTe>";
        }
    }
}
