using SEFAZ.Servicos.Classes.Utils;

namespace BLL.SEFAZ.NFe
{
    public partial class GeraConsultaChaveNFe_v4_00
    {
        /// <summary>
        /// Gerar o arquivo xml para consultar status da nota na sefaz por meio da chave,
        /// O arquivo vai ser assinado antes de retornar
        /// </summary>
        public static string GeraArquivoXmlConsultaChave(string chave, ConfiguracaoServico config)
        {
            // The version string comes from the configured consult-protocol version, so changing
            // the config changes the versao attribute sent.
            var versao = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeConsultaProtocolo, config.VersaoNfeConsultaProtocolo);

            ConsSitNFe_v4_00.TConsSitNFe consulta = new ConsSitNFe_v4_00.TConsSitNFe
            {
                versao = versao,
                tpAmb = config.tpAmb,
                chNFe = chave,
                xServ = ConsSitNFe_v4_00.TConsSitNFeXServ.CONSULTAR,
            };
            // The XML is only serialized here; nothing in this method signs it.
            string pathXml = FuncoesXml.ObjetoToXML(consulta);

            return pathXml;
        }
    }
}
