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

namespace BLL.SEFAZ.CTe
{
    public class SefazCTe_v3_00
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
        private static bool EnviaERP(string metodo, object dados)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, metodo), dados).Result)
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
            return EnviaERP("/AtualizaDadosSEFAZProcessar", new { email = _configuracoes.email, senha = _configuracoes.senha, documento = documento });
        }
        private static bool AtualizaDadosSEFAZCancelar(Documento documento)
        {
            return EnviaERP("/AtualizaDadosSEFAZCancelar", new { email = _configuracoes.email, senha = _configuracoes.senha, documento = documento });
        }
        private static bool AtualizaDadosSEFAZInutilizar(Documento documento)
        {
            return EnviaERP("/AtualizaDadosSEFAZInutilizar", new { email = _configuracoes.email, senha = _configuracoes.senha, documento = documento });
        }
        private static bool AtualizaDadosSEFAZCartaCorrecao(CartaCorrecao cce)
        {
            return EnviaERP("/AtualizaDadosSEFAZCartaCorrecao", new { email = _configuracoes.email, senha = _configuracoes.senha, cce = JsonConvert.SerializeObject(cce) });
        }
        private static bool AtualizaSituacaoDocumento(Documento documento)
        {
            return EnviaERP("/AtualizaSituacaoDocumento", new { email = _configuracoes.email, senha = _configuracoes.senha, documento = documento });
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
            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(_configuracoes.CfgServicoCTe.Certificado);
            return FuncoesXml.AssinarXML(xml, tag, certificado);
        }

        #region CTe
        private static Retorno ProcessarCTe(XML XML)
        {
            // The whole lot (or the CTeOS document) is signed on its infCte and sent as it is.
            var xmlAssinado = Assinar(XML.xml, "infCte");
            var cteServicos = new CTeServicos_v3_00(_configuracoes.CfgServicoCTe, true);
            var retorno = new Retorno();

            // A CT-e OS is not sent in a lot: its reception is synchronous and the reply already
            // carries the protocol.
            if (xmlAssinado.Contains("<CTeOS"))
            {
                var retornoOS = cteServicos.CTeOSRecepcao(xmlAssinado);
                if (retornoOS.protCTe != null)
                {
                    return RegistraProtocolo(xmlAssinado, retornoOS.protCTe, "");
                }
                retorno.cStat = retornoOS.cStat;
                retorno.xMotivo = retornoOS.xMotivo;
                return retorno;
            }

            var retornoLote = cteServicos.CTeRecepcao(xmlAssinado);
            // 103: lot received; anything else is passed back unchanged.
            if (retornoLote.cStat != "103")
            {
                retorno.cStat = retornoLote.cStat;
                retorno.xMotivo = retornoLote.xMotivo;
                return retorno;
            }

            // The receipt is queried until the lot leaves 105 (still being processed), at most
            // five times, three seconds apart.
            var consultaRecibo = GeraConsultaCTe_v3_00.GeraArquivoXmlConsultaRecibo(retornoLote.infRec.nRec, _configuracoes.CfgServicoCTe);
            RetConsReciCTe_v3_00.TRetConsReciCTe retornoRecibo;
            var tentativas = 0;
            do
            {
                System.Threading.Thread.Sleep(3000);
                retornoRecibo = cteServicos.CTeRetRecepcao(consultaRecibo);
            }
            while (retornoRecibo.cStat == "105" && ++tentativas < 5);

            // 104: lot processed, with one protCTe for the single CT-e of the lot.
            if (retornoRecibo.cStat == "104" && retornoRecibo.protCTe != null && retornoRecibo.protCTe.Length > 0)
            {
                return RegistraProtocolo(xmlAssinado, retornoRecibo.protCTe[0], retornoLote.infRec.nRec);
            }
            retorno.cStat = retornoRecibo.cStat;
            retorno.xMotivo = retornoRecibo.xMotivo;
            return retorno;
        }

        /// <summary>
        /// 100 sends the authorized document (cteProc) to the ERP with situation code 2; any other
        /// status marks the document as rejected (5). The protocol's status comes back.
        /// </summary>
        private static Retorno RegistraProtocolo(string xmlAssinado, XmlElement protCTe, string recibo)
        {
            var retorno = new Retorno() { cStat = Campo(protCTe, "cStat"), xMotivo = Campo(protCTe, "xMotivo") };
            if (retorno.cStat != "100")
            {
                AtualizaSituacaoDocumento(new Documento()
                {
                    cd_situacao = 5,
                    chave = Campo(protCTe, "chCTe")
                });
                return retorno;
            }

            var documento = new Documento();
            documento.tp_amb = Campo(protCTe, "tpAmb");
            documento.dig_val = Convert.FromBase64String(Campo(protCTe, "digVal") ?? "");
            documento.c_stat = retorno.cStat;
            documento.x_motivo = retorno.xMotivo;
            documento.versao = protCTe.GetAttribute("versao");
            documento.numero_recibo = recibo;
            documento.dh_recbto = Campo(protCTe, "dhRecbto");
            documento.cd_situacao = 2;
            documento.protocolo = Campo(protCTe, "nProt");
            documento.chave = Campo(protCTe, "chCTe");
            documento.xml = GeraProcCTe_v3_00.GeraArquivoProcCTe(xmlAssinado, documento.versao, protCTe.OuterXml);

            if (!AtualizaDadosSEFAZProcessar(documento))
            {
                retorno.xMotivo = "Falha na Atualização dos dados SEFAZ Documento !";
            }
            return retorno;
        }

        private static Retorno CancelarCTe(XML XML, string xJust, string data)
        {
            var xmlAssinado = Assinar(XML.xml, "infEvento");
            var cteServicos = new CTeServicos_v3_00(_configuracoes.CfgServicoCTe, true);
            var retornoEvento = cteServicos.CTeRecepcaoEventoCancelamento(xmlAssinado, TipoRecepcaoEvento.Cancelamento);

            // As for the NF-e: once the event is registered (135) the CT-e is queried by key after
            // three seconds, and the query records the cancellation and gives the result.
            if (retornoEvento.infEvento.cStat == "135")
            {
                System.Threading.Thread.Sleep(3000);
                return ConsultarChaveCTe(FuncoesXml.XmlToObjeto<EventoCTe_v3_00.TEvento>(xmlAssinado).infEvento.chCTe, xJust, data, null);
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        private static Retorno InutilizarCTe(XML XML, string xJust, string data, int id)
        {
            var xmlAssinado = Assinar(XML.xml, "infInut");
            var cteServicos = new CTeServicos_v3_00(_configuracoes.CfgServicoCTe, true);
            var retornoInut = cteServicos.CTeInutilizacao(xmlAssinado);

            // As for the NF-e, 102 and 256 are both recorded as a voided range (situation code 4).
            if (retornoInut.infInut.cStat == "102" || retornoInut.infInut.cStat == "256")
            {
                var documento = new Documento();
                documento.versao = retornoInut.versao;
                documento.tp_amb = retornoInut.infInut.tpAmb;
                documento.c_stat = retornoInut.infInut.cStat;
                documento.protocolo = retornoInut.infInut.nProt ?? "999999999999999";
                documento.cd_situacao = 4;
                documento.justificativa_cancelamento = xJust;
                documento.data_cancelamento = data;
                documento.id = id;
                documento.xml = GeraProcCTe_v3_00.GeraArquivoProc("procInutCTe", retornoInut.versao, xmlAssinado + FuncoesXml.ObjetoToXML(retornoInut));
                AtualizaDadosSEFAZInutilizar(documento);
            }
            return new Retorno() { cStat = retornoInut.infInut.cStat, xMotivo = retornoInut.infInut.xMotivo };
        }

        /// <summary>
        /// Queries the CT-e by key. 100 rebuilds the cteProc from xmlenvio (signed again) and the
        /// reply's protCTe; 101 records the cancellation found among the reply's events.
        /// </summary>
        private static Retorno ConsultarChaveCTe(string chave, string xJust, string data, string xmlenvio)
        {
            var xml = ConsultaSituacao(chave);
            var retorno = new Retorno() { cStat = xml.DocumentElement["cStat"].InnerText, xMotivo = xml.DocumentElement["xMotivo"].InnerText };
            if (retorno.cStat == "100" && xmlenvio != null)
            {
                return RegistraProtocolo(Assinar(xmlenvio, "infCte"), (XmlElement)xml.GetElementsByTagName("protCTe")[0], "");
            }
            else if (retorno.cStat == "101")
            {
                var procEvento = ProcEvento(xml, "110111", null);
                if (procEvento != null)
                {
                    var retEvento = (XmlElement)procEvento.GetElementsByTagName("retEventoCTe")[0];
                    var documento = new Documento();
                    documento.cd_situacao = 3;
                    documento.c_stat = Campo(retEvento, "cStat");
                    documento.dh_reg_evento = Campo(retEvento, "dhRegEvento");
                    documento.protocolo = Campo(retEvento, "nProt");
                    documento.chave = chave;
                    // Without a justification or date, as in Consultar, the event's own text and
                    // registration time are used.
                    documento.justificativa_cancelamento = xJust ?? Campo(procEvento, "xJust");
                    documento.data_cancelamento = data ?? Convert.ToDateTime(documento.dh_reg_evento).ToString();
                    documento.xml = procEvento.OuterXml;
                    AtualizaDadosSEFAZCancelar(documento);
                }
            }
            return retorno;
        }

        /// <summary>
        /// The situation reply as a document; its text comes back through the ref argument.
        /// </summary>
        private static XmlDocument ConsultaSituacao(string chave)
        {
            var xmlRetorno = GeraConsultaCTe_v3_00.GeraArquivoXmlConsultaChave(chave, _configuracoes.CfgServicoCTe);
            var cteServicos = new CTeServicos_v3_00(_configuracoes.CfgServicoCTe, true);
            cteServicos.CTeConsultaProtocolo(ref xmlRetorno);
            var xml = new XmlDocument() { PreserveWhitespace = true };
            xml.LoadXml(xmlRetorno);
            return xml;
        }

        /// <summary>
        /// The last procEventoCTe of the reply with the given event type (and protocol, when one is
        /// given), or null.
        /// </summary>
        private static XmlElement ProcEvento(XmlDocument xml, string tpEvento, string nProt)
        {
            XmlElement encontrado = null;
            foreach (XmlElement procEvento in xml.GetElementsByTagName("procEventoCTe"))
            {
                var retEvento = (XmlElement)procEvento.GetElementsByTagName("retEventoCTe")[0];
                if (Campo(procEvento, "tpEvento") == tpEvento && (nProt == null || Campo(retEvento, "nProt") == nProt))
                {
                    encontrado = procEvento;
                }
            }
            return encontrado;
        }

        private static Retorno CartaCorrecao(string xml, CartaCorrecao cce)
        {
            var xmlAssinado = Assinar(xml, "infEvento");
            var cteServicos = new CTeServicos_v3_00(_configuracoes.CfgServicoCTe, true);
            var retornoEvento = cteServicos.CTeRecepcaoEventoCartaCorrecao(xmlAssinado, TipoRecepcaoEvento.Nenhum);

            // 135: the letter goes to the ERP with its protocol and sequence number; its
            // procEventoCTe is taken from the CT-e query, as for the cancellation.
            if (retornoEvento.infEvento.cStat == "135")
            {
                cce.protocolo_cce = retornoEvento.infEvento.nProt;
                cce.num_seq_evento = retornoEvento.infEvento.nSeqEvento;
                System.Threading.Thread.Sleep(3000);
                var procEvento = ProcEvento(ConsultaSituacao(FuncoesXml.XmlToObjeto<EventoCTe_v3_00.TEvento>(xmlAssinado).infEvento.chCTe), "110110", cce.protocolo_cce);
                cce.xml = procEvento == null ? null : procEvento.OuterXml;
                AtualizaDadosSEFAZCartaCorrecao(cce);
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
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
            return Executar(() => ProcessarCTe(XML));
        }
        public static Retorno Cancelar(XML XML, string xJust, string data)
        {
            return Executar(() => CancelarCTe(XML, xJust, data));
        }
        public static Retorno Inutilizar(XML XML, string xJust, string data, int id)
        {
            return Executar(() => InutilizarCTe(XML, xJust, data, id));
        }
        public static Retorno Consultar(string chave, string xml)
        {
            return Executar(() => ConsultarChaveCTe(chave, null, null, xml));
        }
        public static Retorno Correcao(string xml, CartaCorrecao cce)
        {
            return Executar(() => CartaCorrecao(xml, cce));
        }
        #endregion
    }
}
