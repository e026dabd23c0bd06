/*
 * Resolves the CT-e web service addresses for one state, environment and emission type, and stores
 * them in static properties. obterEnderecoWebService turns the state enum into its two-letter
 * code. Under SVCRS or SVCSP emission it swaps that code for a contingency node name. It then
 * picks the Producao or Homologacao branch and reads webserviceCT.xml from the application base
 * directory. Each call overwrites the shared properties, so the method must run before any address
 * is read, and readers see only the latest call's result.
 */
using SEFAZ.Servicos.Classes.Utils;
using System;
using System.Linq;
using System.Xml;
using System.IO;

namespace SEFAZ.Servicos.Sefaz
{
    #region Classe para retornar e armazenar endereço para acesso ao webservice
    public class EnderecadorCTe
    {
        /// <summary>
        /// Each property holds one service address read from the chosen environment node; because
        /// it is static, every caller in the process shares it.
        /// </summary>
        public static string endRecepcao { get; set; }
        public static string endConsulta { get; set; }
        public static string endCancelamento { get; set; }
        public static string endRecepcaoEvento { get; set; }
        public static string endInutilizacao { get; set; }
        public static string endRetRecepcao { get; set; }
        public static string endStatusServico { get; set; }
        public static string endRecepcaoCTeOS { get; set; }

        public static void obterEnderecoWebService(Estado codUF, int ambiente, TipoEmissaoCT tpEmis)
        {
            string estado = "";
            //Obtém o nome do Estado
            switch (codUF)
            {
                case Estado.AC: estado = "AC"; break;
                case Estado.AL: estado = "AL"; break;
                case Estado.AP: estado = "AP"; break;
                case Estado.AM: estado = "AM"; break;
                case Estado.BA: estado = "BA"; break;
                case Estado.CE: estado = "CE"; break;
                case Estado.DF: estado = "DF"; break;
                case Estado.ES: estado = "ES"; break;
                case Estado.GO: estado = "GO"; break;
                case Estado.MA: estado = "MA"; break;
                case Estado.MG: estado = "MG"; break;
                case Estado.MS: estado = "MS"; break;
                case Estado.MT: estado = "MT"; break;
                case Estado.PA: estado = "PA"; break;
                case Estado.PB: estado = "PB"; break;
                case Estado.PE: estado = "PE"; break;
                case Estado.PI: estado = "PI"; break;
                case Estado.PR: estado = "PR"; break;
                case Estado.RJ: estado = "RJ"; break;
                case Estado.RN: estado = "RN"; break;
                case Estado.RO: estado = "RO"; break;
                case Estado.RR: estado = "RR"; break;
                case Estado.RS: estado = "RS"; break;
                case Estado.SC: estado = "SC"; break;
                case Estado.SE: estado = "SE"; break;
                case Estado.SP: estado = "SP"; break;
                case Estado.TO: estado = "TO"; break;
            }

            #region Contigencias

            // States are tested with string.Contains against these comma-separated texts, so a
            // match is a substring match on the list text.
            string contSP = "MS, MT, SP, AP, PE, RR";
            string contSCAN = "MG, PR, RS, AC, AL, AM, BA, CE, DF, ES, GO, MA, PA, PB, PI, RJ, RN, RO, SC, SE, TO";

            // The target node depends only on the state, not on which contingency type was passed:
            // MG with teSVCRS still lands on SVSP, and SP with teSVCSP lands on SVRS.
            if ((tpEmis == TipoEmissaoCT.teSVCRS) || (tpEmis == TipoEmissaoCT.teSVCSP))
            {
                if (contSP.Contains(estado))
                {
                    estado = "SVRS";
                }

                // This check runs after the first remap, and SVRS is not a substring of this list,
                // so a state already remapped keeps SVRS.
                if (contSCAN.Contains(estado))
                {
                    estado = "SVSP";
                }
            }
            #endregion

            string configUser = "";

            // Only the value 1 selects production; any other value, such as 2, reads the
            // homologation branch.
            if (ambiente == 1)
            {
                configUser = "Producao";
            }
            else
            {
                configUser = "Homologacao";
            }
            string caminhoDLL = AppDomain.CurrentDomain.BaseDirectory.ToString();

            //ler o xml de produção
            XmlDocument docNFe = new XmlDocument();

            //Verifica se o arquivo Existe
            if (!File.Exists(caminhoDLL + "webserviceCT.xml"))
            {
                string mensagem = "Arquivo com endereço do WebService não foi encontrado, verifique a existência " +
                                  "do arquivo webserviceCT.xml na pasta do sistema";
                throw new Exception(mensagem);
            }
            //Carrega o arquivo se ele existir
            docNFe.Load(caminhoDLL + "webserviceCT.xml");

            //Adquire o nó referente a UF
            XmlNodeList nodelist = docNFe.GetElementsByTagName(estado);

            //Verifica se o estado existe no xml
            if (nodelist.Count == 0)
            {
                // Nodes are matched by tag name, so the state code or contingency name must exist
                // as an element in webserviceCT.xml.
                string mensagem = "Estado informado não está com os endereços de WebService cadastrado.";
                throw new Exception(mensagem);
            }

            //Verifica o nó caso seja produção ou homologação
            endRecepcao = nodelist[0][configUser]["Recepcao"].InnerText;
            // Only the first element with the state's tag, anywhere in the document, is read. If
            // an environment or service child is missing, the indexer returns null and the access
            // throws, and the properties assigned before that point are already overwritten.
            endConsulta = nodelist[0][configUser]["ConsultaProtocolo"].InnerText;
            endRecepcaoEvento = nodelist[0][configUser]["RecepcaoEvento"].InnerText;
            endCancelamento = nodelist[0][configUser]["Cancelamento"].InnerText;
            endInutilizacao = nodelist[0][configUser]["Inutilizacao"].InnerText;
            endRetRecepcao = nodelist[0][configUser]["RetRecepcao"].InnerText;
            endStatusServico = nodelist[0][configUser]["StatusServico"].InnerText;
            endRecepcaoCTeOS = nodelist[0][configUser]["CTeRecepcaoOS"].InnerText;
        }
    }
    #endregion
}
