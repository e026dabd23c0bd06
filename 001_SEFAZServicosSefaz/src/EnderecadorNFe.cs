/*
 * Resolves the NF-e web service addresses for a state, environment, emission type and service
 * version, and stores them in static properties shared by the whole process.
 * obterEnderecoWebService maps the state enum to its code and, under SVC contingency, replaces it
 * with SVC-AN or SVC-RS. It then chooses the Producao or Homologacao branch, picks the XML file by
 * version, and reads every service address from the matching node. Each call overwrites all
 * properties, so it must run before any address is read, and the values reflect only the latest
 * call.
 */
using SEFAZ.Servicos.Classes.Utils;
using System;
using System.Linq;
using System.Xml;
using System.IO;

namespace SEFAZ.Servicos.Sefaz
{
    #region Classe para retornar e armazenar endereço para acesso ao webservice
    /// <summary>
    /// Classe responsável por armzenar o endereço de acesso do WebService
    /// </summary>
    public class EnderecadorNFe
    {
        public static string endRecepcao { get; set; }
        public static string endAutorizacao { get; set; }
        public static string endConsulta { get; set; }
        public static string endCancelamento { get; set; }
        public static string endRecepcaoEvento { get; set; }
        public static string endInutilizacao { get; set; }
        public static string endRetRecepcao { get; set; }
        public static string endRetAutorizacao { get; set; }
        public static string endStatusServico { get; set; }
        public static string endConsultaCadastro { get; set; }
        public static string endDownloadNF { get; set; }

        /// <summary>
        /// These three addresses come from the same environment node as the rest, under the
        /// elements NfeConsultaDest, NFeDistribuicaoDFe and RecepcaoEventoMDe.
        /// </summary>
        public static string endDistribuicaoNFe { get; set; }
        public static string endConsNFeDest { get; set; }
        public static string endRecepcaoEventoMDe { get; set; }

        /// <summary>
        /// Define o endereço do webservice qe será utilizado em todo o processo
        /// </summary>
        /// <param name="codUF">Codigo do estado</param>
        /// <param name="ambiente">Ambiente que será utilizado</param>
        /// <param name="tpEmis">Tipo de emissão (normal ou contingência)</param>
        /// <param name="versao">Versão do serviço utilizada no ws</param>
        public static void obterEnderecoWebService(Estado codUF, int ambiente, TipoEmissao tpEmis, VersaoServico versao)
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
            string contSP = "AC, AL, AP, DF, ES, MG, PB, RJ, RN, RO, RR, RS, SC, SE, SP, TO";
            string contSVCRS = "AM, BA, CE, GO, MA, MS, MT, PA, PE, PI, PR";

            // Either contingency type routes by state alone: BA with teSVCAN still resolves to
            // SVC-RS, and SP with teSVCRS resolves to SVC-AN.
            if (tpEmis == TipoEmissao.teSVCAN || tpEmis == TipoEmissao.teSVCRS)
            {
                if (contSP.Contains(estado))
                {
                    estado = "SVC-AN";
                }

                // This check runs after the first remap, and SVC-AN is not a substring of this
                // list, so a state already remapped keeps SVC-AN.
                if (contSVCRS.Contains(estado))
                {
                    estado = "SVC-RS";
                }
            }
            #endregion

            string configUser = "";

            // Only the value 1 means production; any other value selects the homologation branch.
            if (ambiente == 1)
            {
                configUser = "Producao";
            }
            else
            {
                configUser = "Homologacao";
            }
            string caminhoDLL = AppDomain.CurrentDomain.BaseDirectory.ToString();

            string webservice = "webserviceNF.xml";
            // Version ve400 reads webserviceNF_v4.00.xml; every other version uses
            // webserviceNF.xml. Both files are looked up in the application base directory by
            // plain string concatenation.
            if (versao == VersaoServico.ve400)
            {
                webservice = "webserviceNF_v4.00.xml";
            }

            //ler o xml de produção
            XmlDocument docNFe = new XmlDocument();

            //Verifica se o arquivo Existe
            if (!File.Exists(caminhoDLL + webservice))
            {
                string mensagem = "Arquivo com endereço do WebService não foi encontrado, verifique a existência " +
                                  "do arquivo webserviceNF.xml na pasta do sistema";
                throw new Exception(mensagem);
            }
            //Carrega o arquivo se ele existir
            docNFe.Load(caminhoDLL + webservice);

            //Adquire o nó referente a UF
            XmlNodeList nodelist = docNFe.GetElementsByTagName(estado);

            //Verifica se o estado existe no xml
            if (nodelist.Count == 0)
            {
                // Nodes are matched by tag name, so the state code or SVC name must exist as an
                // element in the selected file.
                string mensagem = "Estado informado não está com os endereços de WebService cadastrado.";
                throw new Exception(mensagem);
            }

            //Verifica o nó caso seja producao ou homologação
            endRecepcao = nodelist[0][configUser]["Recepcao"].InnerText;
            // Only the first node with the state's tag is read. Every service element read below
            // must exist under the environment node, because a missing one makes the indexer
            // return null and the read throw after earlier properties have already been replaced.
            endAutorizacao = nodelist[0][configUser]["Autorizacao"].InnerText;
            endConsulta = nodelist[0][configUser]["ConsultaProtocolo"].InnerText;
            endConsultaCadastro = nodelist[0][configUser]["ConsultaCadastro"].InnerText;
            endRecepcaoEvento = nodelist[0][configUser]["RecepcaoEvento"].InnerText;
            endCancelamento = nodelist[0][configUser]["Cancelamento"].InnerText;
            endInutilizacao = nodelist[0][configUser]["Inutilizacao"].InnerText;
            endRetRecepcao = nodelist[0][configUser]["RetRecepcao"].InnerText;
            endRetAutorizacao = nodelist[0][configUser]["RetAutorizacao"].InnerText;
            endStatusServico = nodelist[0][configUser]["StatusServico"].InnerText;
            endDownloadNF = nodelist[0][configUser]["DownloadNF"].InnerText;

            endConsNFeDest = nodelist[0][configUser]["NfeConsultaDest"].InnerText;
            endDistribuicaoNFe = nodelist[0][configUser]["NFeDistribuicaoDFe"].InnerText;

            // This is the last element read, so the call completes only if it exists. When it is
            // absent, all the other properties already hold the new file's values.
            endRecepcaoEventoMDe = nodelist[0][configUser]["RecepcaoEventoMDe"].InnerText;
        }
    }
    #endregion
}
