/*
 * Builds the XML text of a status query for one MDF-e by its access key. It fills a TConsSitMDFe
 * object with the protocol-query service version, the configured environment type, the key and the
 * fixed action "CONSULTAR", then serializes it.
 */
using System;
using SEFAZ.Servicos.Classes.Utils;

namespace BLL.SEFAZ.MDFe
{
    public class GeraConsultaChaveMDFe_v3_00
    {
        public static String GeraArquivoXmlConsultaChave(String chave, ConfiguracaoServicoMDFe config)
        {
            // The version comes from the protocol-query service setting, not the reception one.
            String versao = Auxiliar.VersaoServicoParaString(ServicoMDFe.MDFeConsultaProtocolo, config.VersaoMDFeConsultaProtocolo);
            ConsSitMDFe_v3_00.TConsSitMDFe consulta = new ConsSitMDFe_v3_00.TConsSitMDFe
                                                        {
                                                            versao = versao,
                                                            tpAmb = config.tpAmb,
                                                            chMDFe = chave,
                                                            xServ = "CONSULTAR"
                                                        };

            String xmlEnviMDFe = FuncoesXml.ObjetoToXMLMDFe<ConsSitMDFe_v3_00.TConsSitMDFe>(consulta);
            return xmlEnviMDFe;
        }
    }
}
