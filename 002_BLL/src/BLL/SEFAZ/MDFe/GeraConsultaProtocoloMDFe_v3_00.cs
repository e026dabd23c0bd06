/*
 * Builds the XML request that asks for the result of a batch sent earlier, identified by its
 * receipt number. It serializes a TConsReciMDFe object holding that number.
 */
using SEFAZ.Servicos.Classes.Utils;


namespace BLL.SEFAZ.MDFe
{
    public class GeraConsultaProtocoloMDFe_v3_00
    {
        public static string GeraArquivoXmlConsultaProtocoloMDFe(string numero_recibo, ConfiguracaoServicoMDFe config)
        {
            // The versao attribute follows the configured return-reception service version.
            string versao = Auxiliar.VersaoServicoParaString(ServicoMDFe.MDFeRetRecepcao, config.VersaoMDFeRetRecepcao);

            //gera com apenas um elemento nRec
            ConsReciMDFe_v3_00.TConsReciMDFe consulta_recibo = new ConsReciMDFe_v3_00.TConsReciMDFe
            {
                versao = versao,
                tpAmb = config.tpAmb,
                nRec = numero_recibo
            };

            string xmlEnviMDFeRecibo = FuncoesXml.ObjetoToXMLMDFe<ConsReciMDFe_v3_00.TConsReciMDFe>(consulta_recibo);

            return xmlEnviMDFeRecibo;
        }
    }
}
