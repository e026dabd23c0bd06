using SEFAZ.Servicos.Classes.Utils;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Xml;
using Cert;
using Cert.Model;
using Newtonsoft.Json;
using SEFAZ.Servicos.Sefaz;

namespace BLL.SEFAZ.MDFe
{
    public class SefazMDFe_v3_00
    {
        private const string ArquivoConfiguracao = @"\configuracao.xml";
        private static ConfiguracaoApp _configuracoes;

        private static string URI = "http://servidor.example/api/Agente";

        private static void CarregarConfiguracao()
        {
            var caminho = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // As in the NF-e class: without a file an empty configuration is used, and the file's
            // address replaces the built-in one for every later report.
            _configuracoes = !File.Exists(caminho + ArquivoConfiguracao)
                ? new ConfiguracaoApp()
                : FuncoesXml.ArquivoXmlParaClasse<ConfiguracaoApp>(caminho + ArquivoConfiguracao);
            URI = _configuracoes.URI;
        }

        /// <summary>
        /// Posts one report to the ERP's API and returns the boolean in the reply; a non-success
        /// HTTP status is read as false.
        /// </summary>
        private static bool EnviaERP(string metodo, Documento documento)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, metodo), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    documento = documento
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                    }
                    return false;
                }
            }
        }
        private static bool AtualizaDadosSEFAZProcessar(Documento documento)
        {
            return EnviaERP("/AtualizaDadosSEFAZProcessar", documento);
        }
        private static bool AtualizaDadosSEFAZCancelar(Documento documento)
        {
            return EnviaERP("/AtualizaDadosSEFAZCancelar", documento);
        }
        private static bool AtualizaSituacaoDocumento(Documento documento)
        {
            return EnviaERP("/AtualizaSituacaoDocumento", documento);
        }

        /// <summary>
        /// Text of the first element with the given name under the node, or null.
        /// </summary>
        private static string Campo(XmlElement no, string nome)
        {
            var lista = no.GetElementsByTagName(nome);
            return lista.Count > 0 ? lista[0].InnerText : null;
        }

        private static string Assinar(string xml, string tag)
        {
            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(_configuracoes.CfgServicoMDFe.Certificado);
            return FuncoesXml.AssinarXML(xml, tag, certificado);
        }

        /// <summary>
        /// Signs the event on its infEvento and returns the access key it refers to.
        /// </summary>
        private static string AssinarEvento(string xml, out string chave)
        {
            var xmlAssinado = Assinar(xml, "infEvento");
            chave = FuncoesXml.XmlToObjeto<EventoMDFe_v3_00.TEvento>(xmlAssinado).infEvento.chMDFe;
            return xmlAssinado;
        }

        /// <summary>
        /// The processed manifest (mdfeProc): the MDFe element of the signed lot with the protocol.
        /// </summary>
        private static string GeraProc(string xmlAssinado, XmlElement protMDFe)
        {
            var xml = new XmlDocument() { PreserveWhitespace = true };
            xml.LoadXml(xmlAssinado);
            var mdfe = xml.GetElementsByTagName("MDFe")[0].OuterXml;
            // GeraProcMDFe_v3_00 reads the protocol under the schema class's own root name.
            var prot = protMDFe.OuterXml.Replace("<protMDFe", "<TProtMDFe").Replace("</protMDFe>", "</TProtMDFe>");
            return GeraProcMDFe_v3_00.GeraArquivoProcMDFe(mdfe, protMDFe.GetAttribute("versao"), Campo(protMDFe, "nProt"), prot);
        }

        #region MDFe
        private static Retorno ProcessarMDFe(XML XML)
        {
            // The whole lot is signed on its infMDFe and sent as it is.
            var xmlAssinado = Assinar(XML.xml, "infMDFe");
            var mdfeServicos = new MDFeServicos_v3_00(_configuracoes.CfgServicoMDFe, true);
            var retorno = new Retorno();

            var retornoLote = mdfeServicos.MDFeRecepcao(xmlAssinado);
            // 103: lot received; anything else is passed back unchanged.
            if (retornoLote.cStat != "103")
            {
                retorno.cStat = retornoLote.cStat;
                retorno.xMotivo = retornoLote.xMotivo;
                return retorno;
            }

            // The receipt is queried until the lot leaves 105 (still being processed), at most
            // five times, three seconds apart.
            var consultaRecibo = GeraConsultaProtocoloMDFe_v3_00.GeraArquivoXmlConsultaProtocoloMDFe(retornoLote.infRec.nRec, _configuracoes.CfgServicoMDFe);
            RetConsReciMDFe_v3_00.TRetConsReciMDFe retornoRecibo;
            var tentativas = 0;
            do
            {
                System.Threading.Thread.Sleep(3000);
                retornoRecibo = mdfeServicos.MDFeRetRecepcao(consultaRecibo);
            }
            while (retornoRecibo.cStat == "105" && ++tentativas < 5);

            // 104: lot processed, with the protocol of the single manifest of the lot.
            if (retornoRecibo.cStat != "104" || retornoRecibo.protMDFe == null)
            {
                retorno.cStat = retornoRecibo.cStat;
                retorno.xMotivo = retornoRecibo.xMotivo;
                return retorno;
            }

            return RegistraProtocolo(xmlAssinado, retornoRecibo.protMDFe, retornoLote.infRec.nRec);
        }

        /// <summary>
        /// 100 sends the authorized document (mdfeProc) to the ERP with situation code 2, as the
        /// NF-e flows do; any other status marks it as rejected (5). The protocol's status comes
        /// back.
        /// </summary>
        private static Retorno RegistraProtocolo(string xmlAssinado, XmlElement protMDFe, string recibo)
        {
            var retorno = new Retorno() { cStat = Campo(protMDFe, "cStat"), xMotivo = Campo(protMDFe, "xMotivo") };
            if (retorno.cStat != "100")
            {
                AtualizaSituacaoDocumento(new Documento()
                {
                    cd_situacao = 5,
                    chave = Campo(protMDFe, "chMDFe")
                });
                return retorno;
            }

            var documento = new Documento();
            documento.tp_amb = Campo(protMDFe, "tpAmb");
            documento.dig_val = Convert.FromBase64String(Campo(protMDFe, "digVal") ?? "");
            documento.c_stat = retorno.cStat;
            documento.x_motivo = retorno.xMotivo;
            documento.versao = protMDFe.GetAttribute("versao");
            documento.numero_recibo = recibo;
            documento.dh_recbto = Campo(protMDFe, "dhRecbto");
            documento.cd_situacao = 2;
            documento.protocolo = Campo(protMDFe, "nProt");
            documento.chave = Campo(protMDFe, "chMDFe");
            documento.xml = GeraProc(xmlAssinado, protMDFe);

            if (!AtualizaDadosSEFAZProcessar(documento))
            {
                retorno.xMotivo = "Falha na Atualização dos dados SEFAZ Documento !";
            }
            return retorno;
        }

        private static Retorno CancelarMDFe(XML XML, string xJust, string data)
        {
            string chave;
            var xmlAssinado = AssinarEvento(XML.xml, out chave);
            var mdfeServicos = new MDFeServicos_v3_00(_configuracoes.CfgServicoMDFe, true);
            var retornoEvento = mdfeServicos.MDFeRecepcaoEventoCancelamento(xmlAssinado, TipoRecepcaoEvento.Cancelamento);

            // As for the NF-e: once the event is registered (135) the manifest is queried by key
            // after three seconds, and the query records the cancellation and gives the result.
            if (retornoEvento.infEvento.cStat == "135")
            {
                System.Threading.Thread.Sleep(3000);
                return ConsultarChaveMDFe(chave, xJust, data, null);
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        /// <summary>
        /// 100 rebuilds the mdfeProc from xmlenvio (signed again) and the reply's protMDFe; 101
        /// records the cancellation found among the reply's events (situation code 3) and 132 the
        /// closing (6).
        /// </summary>
        private static Retorno ConsultarChaveMDFe(string chave, string xJust, string data, string xmlenvio)
        {
            var xmlRetorno = GeraConsultaChaveMDFe_v3_00.GeraArquivoXmlConsultaChave(chave, _configuracoes.CfgServicoMDFe);
            var mdfeServicos = new MDFeServicos_v3_00(_configuracoes.CfgServicoMDFe, true);
            // The reply text comes back through the ref argument.
            var retornoConsulta = mdfeServicos.MDFeConsultaProtocolo(ref xmlRetorno);
            var retorno = new Retorno() { cStat = retornoConsulta.cStat, xMotivo = retornoConsulta.xMotivo };

            var xml = new XmlDocument() { PreserveWhitespace = true };
            xml.LoadXml(xmlRetorno);
            if (retorno.cStat == "100" && xmlenvio != null)
            {
                return RegistraProtocolo(Assinar(xmlenvio, "infMDFe"), (XmlElement)xml.GetElementsByTagName("protMDFe")[0], "");
            }
            else if (retorno.cStat == "101")
            {
                // The last cancellation event (110111) of the reply is recorded.
                XmlElement cancelamento = null;
                foreach (XmlElement procEvento in xml.GetElementsByTagName("procEventoMDFe"))
                {
                    if (Campo(procEvento, "tpEvento") == "110111")
                    {
                        cancelamento = procEvento;
                    }
                }
                if (cancelamento != null)
                {
                    var retEvento = (XmlElement)cancelamento.GetElementsByTagName("retEventoMDFe")[0];
                    var documento = new Documento();
                    documento.cd_situacao = 3;
                    documento.c_stat = Campo(retEvento, "cStat");
                    documento.dh_reg_evento = Campo(retEvento, "dhRegEvento");
                    documento.protocolo = Campo(retEvento, "nProt");
                    documento.chave = chave;
                    // Without a justification or date, as in Consultar, the event's own text and
                    // registration time are used.
                    documento.justificativa_cancelamento = xJust ?? Campo(cancelamento, "xJust");
                    documento.data_cancelamento = data ?? Convert.ToDateTime(documento.dh_reg_evento).ToString();
                    documento.xml = cancelamento.OuterXml;
                    AtualizaDadosSEFAZCancelar(documento);
                }
            }
            else if (retorno.cStat == "132")
            {
                AtualizaSituacaoDocumento(new Documento() { cd_situacao = 6, chave = chave });
            }
            return retorno;
        }

        private static Retorno EncerrarMDFe(string xml)
        {
            string chave;
            var xmlAssinado = AssinarEvento(xml, out chave);
            var mdfeServicos = new MDFeServicos_v3_00(_configuracoes.CfgServicoMDFe, true);
            var retornoEvento = mdfeServicos.MDFeRecepcaoEventoEncerramento(xmlAssinado, TipoRecepcaoEvento.Nenhum);

            // 135: the closing is registered and the ERP records situation code 6.
            if (retornoEvento.infEvento.cStat == "135")
            {
                AtualizaSituacaoDocumento(new Documento() { cd_situacao = 6, chave = chave });
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        private static Retorno IncluirCondutorMDFe(XML XML)
        {
            string chave;
            var xmlAssinado = AssinarEvento(XML.xml, out chave);
            var mdfeServicos = new MDFeServicos_v3_00(_configuracoes.CfgServicoMDFe, true);
            var retornoEvento = mdfeServicos.MDFeRecepcaoEventoIncCondutor(xmlAssinado, TipoRecepcaoEvento.Nenhum);
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        /// <summary>
        /// Sends the query of manifests not yet closed (consMDFeNaoEnc, not signed) as it came.
        /// </summary>
        private static Retorno ConsultaNaoEncerrados(string xml)
        {
            var mdfeServicos = new MDFeServicos_v3_00(_configuracoes.CfgServicoMDFe, true);
            var retornoConsulta = mdfeServicos.MDFeConsultaNaoEncerrados(xml);
            return new Retorno() { cStat = retornoConsulta.cStat, xMotivo = retornoConsulta.xMotivo };
        }
        #endregion

        #region PROPRIEDADES PUBLICAS
        /// <summary>
        /// The configuration is read again on every public call; every failure comes back as
        /// cStat 999 with the exception text.
        /// </summary>
        private static Retorno Executar(Func<Retorno> servico)
        {
            try
            {
                CarregarConfiguracao();
                return servico();
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        public static Retorno Processar(XML XML)
        {
            return Executar(() => ProcessarMDFe(XML));
        }
        public static Retorno Cancelar(XML XML, string xJust, string data)
        {
            return Executar(() => CancelarMDFe(XML, xJust, data));
        }
        public static Retorno Consultar(string chave, string xml)
        {
            return Executar(() => ConsultarChaveMDFe(chave, null, null, xml));
        }
        public static Retorno Encerrar(string xml, string xJust, string data)
        {
            return Executar(() => EncerrarMDFe(xml));
        }
        public static Retorno IncluirCondutor(XML dados, string cpf, string condutor, int id)
        {
            return Executar(() => IncluirCondutorMDFe(dados));
        }
        public static Retorno ConsultEncMDFe(string xml, string data)
        {
            return Executar(() => ConsultaNaoEncerrados(xml));
        }
        #endregion
    }
}
