using SEFAZ.Servicos.Classes.Utils;

namespace BLL.SEFAZ.NFe
{
    public partial class GeraConsultaChaveNFe_v4_00
    {
        /// <summary>
        /// Gerar o arquivo xml para consultar status da nota na sefaz por meio do Nrec,
        /// O arquivo vai ser assinado antes de retornar
        /// </summary>
        public static string GeraArquivoXmlConsultaRecibo(ConfiguracaoServico config, string nRec)
        {
            // This uses the same protocol-consult service version as the key query, not a separate
            // receipt setting.
            var versao = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeConsultaProtocolo, config.VersaoNfeConsultaProtocolo);

            ConsReciNFe_v4_00.TConsReciNFe consulta = new ConsReciNFe_v4_00.TConsReciNFe
            {
                versao = versao,
                tpAmb = config.tpAmb,
                nRec = nRec
            };

            // The result is returned unsigned, as plain serialized XML.
            string pathXml = FuncoesXml.ObjetoToXML(consulta);

            return pathXml;
        }
    }
}
