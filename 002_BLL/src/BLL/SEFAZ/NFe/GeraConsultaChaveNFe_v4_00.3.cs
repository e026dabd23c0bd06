/*
 * Builds the serialized status-of-service request for the SEFAZ servers, stamping the configured
 * version and state code and fixing the service to STATUS.
 */
using SEFAZ.Servicos.Classes.Utils;

namespace BLL.SEFAZ.NFe
{
    public partial class GeraConsultaChaveNFe_v4_00
    {
        /// <summary>
        /// Gera o arquivo xml para consulta de status dos servidores da sefaz
        /// </summary>
        public static string GeraArquivoXmlConsultaStatus(ConfiguracaoServico config)
        {
            ConsStatServ_v4_00.TConsStatServ consulta = new ConsStatServ_v4_00.TConsStatServ();

            var versao = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeStatusServico, config.VersaoNfeStatusServico);

            consulta.versao = versao;
            consulta.cUF = config.cUF;

            // Any environment other than Producao is sent as Homologacao, so the request carries
            // only one of those two values.
            if (config.tpAmb == TipoAmbiente.Producao)
            {
                consulta.tpAmb = TipoAmbiente.Producao;
            }
            else
            {
                //Homolagação
                consulta.tpAmb = TipoAmbiente.Homologacao;
            }

            consulta.xServ = ConsStatServ_v4_00.TConsStatServXServ.STATUS;

            string pathXml = FuncoesXml.ObjetoToXML(consulta);

            return pathXml;
        }
    }
}
