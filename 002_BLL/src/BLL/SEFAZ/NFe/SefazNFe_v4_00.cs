/*
 * Sends NFe documents and related events to the SEFAZ web services and reports each outcome to a
 * separate HTTP API. Every public entry point reloads the static configuration, calls one private
 * workflow and turns any exception into a Retorno with status 999. Each workflow signs or
 * generates XML with the configured certificate and calls NFeServicos_v4_00. On selected statuses
 * it builds a processed XML and posts the data through one of the Atualiza helpers. Those helpers
 * share the configured URI and credentials and return the API's boolean answer, or false on a
 * non-success HTTP status.
 */
using SEFAZ.Servicos.Classes.Utils;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;
using Cert;
using Cert.Model;
using Newtonsoft.Json;
using SEFAZ.Servicos.Sefaz;
using Ralmevan.Model;
using System.Threading;
using static SEFAZ.Servicos.Sefaz.NFeServicos_v4_00;

namespace BLL.SEFAZ.NFe
{
    /// <summary>
    /// All members are static, so the loaded configuration and the API base address are shared by
    /// every caller of the class.
    /// </summary>
    public class SefazNFe_v4_00
    {
        /// <summary>
        /// The leading backslash lets this be appended directly to the assembly directory, which
        /// Path.GetDirectoryName returns without a trailing separator.
        /// </summary>
        private const string ArquivoConfiguracao = @"\configuracao.xml";
        static readonly string _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Set by CarregarConfiguracao; every private workflow and Atualiza helper reads it, so
        /// they depend on that load having run first.
        /// </summary>
        private static ConfiguracaoApp _configuracoes;

        /// <summary>
        /// Base address of the update API; replaced by the configured URI on every configuration
        /// load.
        /// </summary>
        private static string URI = "http://servidor.example/api/Agente";

        /// <summary>
        /// Builds the configuration from the XML file beside the executing assembly, or from a
        /// default ConfiguracaoApp when that file does not exist, and copies its URI into the
        /// shared field.
        /// </summary>
        private static void CarregarConfiguracao()
        {
            var caminho = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                if (!File.Exists(caminho + ArquivoConfiguracao))
                {
                    _configuracoes = new ConfiguracaoApp();
                }
                else
                {
                    _configuracoes = FuncoesXml.ArquivoXmlParaClasse<ConfiguracaoApp>(caminho + ArquivoConfiguracao);
                }
                // A zero timeout is replaced by 3000 before any service call reads CfgServico.
                if (_configuracoes.CfgServico.TimeOut == 0)
                {
                    _configuracoes.CfgServico.TimeOut = 3000;
                }
                // Overwrites the default address unconditionally, so the value in the
                // configuration is the one every Atualiza helper uses.
                URI = _configuracoes.URI;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the authorized document with the configured credentials to the
        /// AtualizaDadosSEFAZProcessar endpoint. The result is the boolean in the response body, or
        /// false for a non-success status. Exceptions from the request reach the public wrapper's
        /// catch.
        /// </summary>
        private static bool AtualizaDadosSEFAZProcessar(Documento documento)
        {
            using (HttpClient client = new HttpClient())
            {
                // PostAsJsonAsync serializes the anonymous object, so the JSON property names are
                // email, senha and documento; Result blocks until the response arrives.
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaDadosSEFAZProcessar"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    documento = documento
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // The body is expected to be a JSON boolean; any other body makes
                        // DeserializeObject throw rather than return false.
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Same request and response handling as AtualizaDadosSEFAZProcessar, sent to the
        /// cancellation endpoint after a cancellation event is confirmed.
        /// </summary>
        private static bool AtualizaDadosSEFAZCancelar(Documento documento)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaDadosSEFAZCancelar"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    documento = documento
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Same request and response handling, sent to the inutilização endpoint.
        /// </summary>
        private static bool AtualizaDadosSEFAZInutilizar(Documento documento)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaDadosSEFAZInutilizar"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    documento = documento
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the Documento helpers, the MDe is serialized to a JSON string first, so the
        /// documento property carries a string holding JSON inside the JSON body.
        /// </summary>
        private static bool AtualizaDadosSEFAZDFe(MDe documento)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaDadosSEFAZDFe"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    documento = JsonConvert.SerializeObject(documento)
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Posts the whole MDe, nested as a JSON string, after a manifestation event or an NFe
        /// download has updated it.
        /// </summary>
        private static bool AtualizaDadosSEFAZDFeEvento(MDe documento)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaDadosSEFAZDFeEvento"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    documento = JsonConvert.SerializeObject(documento)
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Sends the correction letter nested as a JSON string under the property name cce rather
        /// than documento.
        /// </summary>
        private static bool AtualizaDadosSEFAZCartaCorrecao(CartaCorrecao cce)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaDadosSEFAZCartaCorrecao"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    cce = JsonConvert.SerializeObject(cce)
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Used only to record a new situation code for a chave when a submitted NFe is not
        /// accepted.
        /// </summary>
        private static bool AtualizaSituacaoDocumento(Documento documento)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaSituacaoDocumento"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    documento = documento
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Stores the last NSU reached for the company id so a later distribution query can resume
        /// from it.
        /// </summary>
        private static bool AtualizaUltNSU(int id, string ultNSU)
        {
            using (HttpClient client = new HttpClient())
            {
                using (HttpResponseMessage response = client.PostAsJsonAsync(string.Concat(URI, "/AtualizaUltNSU"), new
                {
                    email = _configuracoes.email,
                    senha = _configuracoes.senha,
                    id = id,
                    ultNSU = ultNSU
                }).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var registro = JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
                        return registro;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        #region NFe
        /// <summary>
        /// Signs the NFe inside a batch, submits it for authorization and, when authorized, builds
        /// the processed XML and posts it. Expects a root whose first child is the version node,
        /// which also contains an indSinc element and has the NFe as its last child.
        /// </summary>
        private static Retorno ProcessarNFe(XML XML)
        {

            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(_configuracoes.CfgServico.Certificado);
            XmlDocument xmldoc = new XmlDocument();
            Retorno retorno = new Retorno();

            // Parsing is done on the raw batch; an XML declaration before the root would not
            // change LastChild, which is the root element.
            xmldoc.LoadXml(XML.xml);
            // Takes the last child of the root element, which is expected to be the NFe to sign.
            var infnfe = xmldoc.LastChild.LastChild.OuterXml;
            // The variable holds the indSinc element, not a lot id; it is kept so it can be put
            // back in the rebuilt batch.
            var idLote = xmldoc.GetElementsByTagName("indSinc")[0].OuterXml;
            var versao = xmldoc.LastChild.FirstChild.OuterXml;

            var xmlAssinado = FuncoesXml.AssinarXML(infnfe, "infNFe", certificado);
            // Rebuilds the root's content as version node, indSinc and signed NFe, in that order;
            // any other child of the root is dropped.
            xmldoc.LastChild.InnerXml = versao + idLote + xmlAssinado;

            // Plain text replacement, so only an NFe tag written exactly as <NFe> with no
            // attributes receives the namespace.
            var xmlStringLote = xmldoc.OuterXml.Replace("<NFe>", "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">");

            //Envia o lote assinado a SEFAZ
            var nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);
            var retornoStatusLote = nfeServicos.NFeAutorizacao(xmlStringLote);

            // The protocol is read only for batch status 104; any other batch status is returned
            // as it is.
            if (retornoStatusLote.cStat == "104")
            {
                // Waits seven seconds before reading the protocol carried in the authorization
                // response.
                System.Threading.Thread.Sleep(7000);

                // The as cast yields null when Item is not a TProtNFe, so the next line would
                // throw and the wrapper would return status 999.
                var retornoProtNFe = (retornoStatusLote.Item as RetEnviNFe_v4_00.TProtNFe);
                // Only protocol status 100 leads to the document being stored; any other protocol
                // status marks the chave with situation 5.
                if (retornoProtNFe.infProt.cStat == "100")
                {
                    var documento = new Documento();

                    documento.tp_amb = (retornoProtNFe.infProt.tpAmb == RetEnviNFe_v4_00.TAmb.Item1) ? "1" : "2";
                    documento.dig_val = retornoProtNFe.infProt.digVal;
                    documento.c_stat = retornoProtNFe.infProt.cStat;
                    documento.x_motivo = retornoProtNFe.infProt.xMotivo;
                    documento.versao = retornoProtNFe.versao;
                    documento.numero_recibo = "";
                    documento.dh_recbto = retornoProtNFe.infProt.dhRecbto;
                    documento.cd_situacao = 2;
                    documento.protocolo = retornoProtNFe.infProt.nProt;
                    documento.chave = retornoProtNFe.infProt.chNFe;
                    // The processed NFe joins the signed NFe and the serialized protocol, with the
                    // response version and protocol number.
                    documento.xml = GeraProcNFe_v4_00.GeraAqurivoProcNFe(xmlAssinado, documento.versao, documento.protocolo, FuncoesXml.ObjetoToXML<RetEnviNFe_v4_00.TProtNFe>(retornoProtNFe));

                    // A failed update keeps the authorization status but replaces the reason, so
                    // the caller can tell that the NFe was authorized but not recorded.
                    if (!AtualizaDadosSEFAZProcessar(documento))
                    {
                        retorno.cStat = retornoProtNFe.infProt.cStat;
                        retorno.xMotivo = "Falha na Atualização dos dados SEFAZ Documento !";
                    }
                    else
                    {
                        retorno.cStat = retornoProtNFe.infProt.cStat;
                        retorno.xMotivo = retornoProtNFe.infProt.xMotivo;
                    }
                }
                else
                {
                    // The boolean result of this update is not checked.
                    AtualizaSituacaoDocumento(new Documento()
                    {
                        cd_situacao = 5,
                        chave = retornoProtNFe.infProt.chNFe
                    });
                    // This branch returns the batch status and reason, not those of the rejected
                    // protocol.
                    retorno.cStat = retornoStatusLote.cStat;
                    retorno.xMotivo = retornoStatusLote.xMotivo;
                }

                return retorno;
            }
            retorno.cStat = retornoStatusLote.cStat;
            retorno.xMotivo = retornoStatusLote.xMotivo;
            return retorno;
        }
        /// <summary>
        /// Signs the first cancellation event of the request, sends it and, when the event is
        /// registered, queries the key so the cancelled state is stored by ConsultarChaveNFe.
        /// </summary>
        private static Retorno CancelarNFe(XML XML, string xJust, string data)
        {
            // Only evento[0] is signed, so any further event in the request is sent unsigned.
            var pedidoCanc = FuncoesXml.XmlToObjeto<EnvEventoCancNFe_v4_00.TEnvEvento>(XML.xml);
            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(_configuracoes.CfgServico.Certificado);

            // The event is turned into XML, signed on infEvento, then read back into the request
            // object so the whole request can be serialized with the signature inside.
            var xmlAssinado = FuncoesXml.ObjetoToXML<EnvEventoCancNFe_v4_00.TEvento>(pedidoCanc.evento[0]);
            xmlAssinado = FuncoesXml.AssinarXML(xmlAssinado, "infEvento", certificado);
            pedidoCanc.evento[0] = FuncoesXml.XmlToObjeto<EnvEventoCancNFe_v4_00.TEvento>(xmlAssinado);

            xmlAssinado = FuncoesXml.ObjetoToXML<EnvEventoCancNFe_v4_00.TEnvEvento>(pedidoCanc);

            // Adds the namespace to each text match of <evento in the serialized request.
            xmlAssinado = xmlAssinado.Replace("<evento", "<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\"");
            var retorno = new Retorno();

            var nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);
            var retornoEnvEvento = nfeServicos.NFeRecepcaoEvento(xmlAssinado, TipoRecepcaoEvento.Cancelamento);

            // Status 135 is read from the first returned event; other statuses return that event's
            // status and reason.
            if (retornoEnvEvento.retEvento[0].infEvento.cStat == "135")
            {
                System.Threading.Thread.Sleep(3000);
                // The signed cancellation XML is passed as xmlenvio, but ConsultarChaveNFe reads
                // that argument only when the query returns 100.
                return ConsultarChaveNFe(retornoEnvEvento.retEvento[0].infEvento.chNFe, xJust, data, xmlAssinado);
            }
            retorno.cStat = retornoEnvEvento.retEvento[0].infEvento.cStat;
            retorno.xMotivo = retornoEnvEvento.retEvento[0].infEvento.xMotivo;
            return retorno;
        }
        /// <summary>
        /// Signs the inutilização request, sends it and, for status 102 or 256, posts a Documento
        /// with situation 4 and the processed XML.
        /// </summary>
        private static Retorno InutilizarNFe(XML XML, string xJust, string data, int id)
        {
            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(_configuracoes.CfgServico.Certificado);
            // The whole request is signed on infInut; the signed text goes in both the request and
            // the processed XML.
            var xmlAssinado = FuncoesXml.AssinarXML(XML.xml, "infInut", certificado);

            var nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);
            var retornoInut = nfeServicos.NFeInutilizacao(xmlAssinado);

            Retorno retorno = new Retorno();
            // Any other status skips the update and only returns the service status.
            if (retornoInut.infInut.cStat == "102" || retornoInut.infInut.cStat == "256")
            {
                var documento = new Documento();
                documento.versao = retornoInut.versao;
                documento.tp_amb = (retornoInut.infInut.tpAmb == RetInutNFe_v4_00.TAmb.Item1) ? "1" : "2";
                documento.c_stat = retornoInut.infInut.cStat;
                documento.protocolo = retornoInut.infInut.nProt;
                // The justification and date are stored in the cancellation fields of the
                // Documento.
                documento.cd_situacao = 4;
                documento.justificativa_cancelamento = xJust;
                documento.data_cancelamento = data;
                documento.id = id;

                var XML_inutilizado = FuncoesXml.ObjetoToXML<RetInutNFe_v4_00.TRetInutNFe>(retornoInut);
                // An empty processed-inutilização wrapper is serialized only to get its root
                // element and version attribute; its content is replaced below.
                var xmlProc = FuncoesXml.ObjetoToXML<ProcInutNFe_v4_00.TProcInutNFe>(new ProcInutNFe_v4_00.TProcInutNFe()
                {
                    versao = documento.versao,
                    inutNFe = new ProcInutNFe_v4_00.TInutNFe()
                });

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(xmlProc);
                // The signed request followed by the serialized response become the content of the
                // wrapper's first node.
                xml.FirstChild.InnerXml = xmlAssinado + XML_inutilizado;
                var x = xml.OuterXml;
                // Only a retInutNFe tag whose attributes are exactly versao="3.00" receives the
                // namespace; any other version text stays without it.
                x = x.Replace("<retInutNFe versao=\"3.00\">", "<retInutNFe versao=\"3.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");

                documento.xml = x;
                // A null protocol is replaced by a fixed fifteen-digit value before posting.
                if (documento.protocolo == null) { documento.protocolo = "999999999999999"; }
                // Its result is ignored, so the returned status reflects only the service
                // response.
                AtualizaDadosSEFAZInutilizar(documento);
            }
            retorno.cStat = retornoInut.infInut.cStat;
            retorno.xMotivo = retornoInut.infInut.xMotivo;
            return retorno;
        }
        /// <summary>
        /// Queries a key and stores the result: status 100 stores an authorized document, and
        /// status 101 stores each cancellation event found. It reads _configuracoes without loading
        /// it, so it must run after CarregarConfiguracao, as the Consultar wrapper and CancelarNFe
        /// both do.
        /// </summary>
        public static Retorno ConsultarChaveNFe(string chave, string xJust, string data, string xmlenvio)
        {
            var arquivoXml = GeraConsultaChaveNFe_v4_00.GeraArquivoXmlConsultaChave(chave, _configuracoes.CfgServico);
            var nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);
            var retorno = nfeServicos.NFeConsultaProtocolo(arquivoXml);
            var retornoConsulta = new Retorno();
            var documento = new Documento();
            //Sucesso
            if (retorno.cStat == "100")
            {
                // The response is serialized and read back as TRetConsSitNFe to reach the typed
                // protNFe fields used below.
                var retornoConf = FuncoesXml.XmlToObjeto<RetConsSitNFe_v4_00.TRetConsSitNFe>(FuncoesXml.ObjetoToXML<object>(retorno));

                documento.versao = retorno.protNFe.versao;
                documento.tp_amb = (retorno.tpAmb == RetConsSitNFe_v4_00.TAmb.Item1) ? "1" : "2";
                documento.chave = chave;
                documento.dh_recbto = retornoConf.protNFe.infProt.dhRecbto.ToString();
                documento.protocolo = retornoConf.protNFe.infProt.nProt;
                documento.dig_val = retornoConf.protNFe.infProt.digVal;
                documento.c_stat = retornoConf.protNFe.infProt.cStat;
                documento.x_motivo = retornoConf.protNFe.infProt.xMotivo;
                // A new Documento is filled here, so this sets numero_recibo to an empty string
                // whenever that property starts as null.
                if (documento.numero_recibo == null) { documento.numero_recibo = ""; }
                documento.cd_situacao = 2;

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(xmlenvio);
                // xmlenvio must have the same layout as an authorization batch, with the NFe as
                // the last child of the root; that NFe is signed again to build the processed XML.
                var infnfe = xml.LastChild.LastChild.OuterXml;
                var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(_configuracoes.CfgServico.Certificado);
                var xmlAssinado = FuncoesXml.AssinarXML(infnfe, "infNFe", certificado);


                documento.xml = GeraProcNFe_v4_00.GeraAqurivoProcNFe(xmlAssinado, documento.versao, documento.protocolo, FuncoesXml.ObjetoToXML<RetConsSitNFe_v4_00.TProtNFe>(retorno.protNFe));

                // Only a failed update sets the result here; on success retornoConsulta.cStat
                // stays null and the query status is copied below.
                if (!AtualizaDadosSEFAZProcessar(documento))
                {
                    retornoConsulta.cStat = documento.c_stat;
                    retornoConsulta.xMotivo = "Falha na Atualização dos dados SEFAZ Documento !";
                }
            }
            else if (retorno.cStat == "101")
            {
                // Every event of type 110111 posts a cancellation, so with two such events the
                // update runs twice and the later one sets the result if both fail.
                foreach (var cancelada in retorno.procEventoNFe)
                {
                    if (cancelada.evento.infEvento.tpEvento == "110111")
                    {
                        documento.cd_situacao = 3;
                        documento.c_stat = cancelada.retEvento.infEvento.cStat;
                        documento.dh_reg_evento = cancelada.retEvento.infEvento.dhRegEvento;
                        documento.protocolo = cancelada.retEvento.infEvento.nProt;
                        documento.chave = cancelada.retEvento.infEvento.chNFe;
                        documento.justificativa_cancelamento = xJust;
                        // Consultar passes null for xJust, so this fixed text is stored when the
                        // cancellation is found by a plain query.
                        if (documento.justificativa_cancelamento == null) { documento.justificativa_cancelamento = "FALHA NA ATUALIZACAO DO STATUS DO DOCUMENTO"; }
                        // With no date given, the event registration time is parsed and formatted
                        // with the current culture's default date and time format.
                        if (data != null) { documento.data_cancelamento = data; } else { documento.data_cancelamento = Convert.ToDateTime(documento.dh_reg_evento).ToString(); }
                        // The processed event XML is built from the whole query response, not from
                        // the single matching event.
                        documento.xml = GeraProcEventoNFe_v4_00.GeraAqurivoProcEentoNFe(retorno);

                        if (!AtualizaDadosSEFAZCancelar(documento))
                        {
                            retornoConsulta.cStat = documento.c_stat;
                            retornoConsulta.xMotivo = "Falha na Atualização dos dados SEFAZ Documento !";
                        }
                    }
                }
            }
            // The status and reason of the query end up in the result unless a failed update was
            // set in the branches above.
            if (retornoConsulta.cStat == null)
            {
                retornoConsulta.cStat = retorno.cStat;
                retornoConsulta.xMotivo = retorno.xMotivo;
            }
            return retornoConsulta;
        }
        /// <summary>
        /// Signs the first event of a correction letter request, sends it and, when the batch is
        /// 128 and the last returned event is 135, stores the letter with its processed event XML.
        /// </summary>
        private static Retorno CartaCorrecao(XML XML, int id, string xJust, string data)
        {
            var pedidoCCe = FuncoesXml.XmlToObjeto<EnvCCe_v4_00.TEnvEvento>(XML.xml);
            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(_configuracoes.CfgServico.Certificado);

            // Same sign-and-rebuild sequence as CancelarNFe: serialize evento[0], sign infEvento,
            // read it back, serialize the whole request.
            var xmlAssinado = FuncoesXml.ObjetoToXML<EnvCCe_v4_00.TEvento>(pedidoCCe.evento[0]);
            xmlAssinado = FuncoesXml.AssinarXML(xmlAssinado, "infEvento", certificado);
            pedidoCCe.evento[0] = FuncoesXml.XmlToObjeto<EnvCCe_v4_00.TEvento>(xmlAssinado);

            xmlAssinado = FuncoesXml.ObjetoToXML<EnvCCe_v4_00.TEnvEvento>(pedidoCCe);

            xmlAssinado = xmlAssinado.Replace("<evento", "<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\"");

            var nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);

            var retornoEnvEvento = nfeServicos.NFeRecepcaoEvento(xmlAssinado, TipoRecepcaoEvento.Cancelamento);

            var retorno = new Retorno();
            // Any batch status other than 128 returns the batch status and reason.
            if (retornoEnvEvento.cStat == "128")
            {
                if (retornoEnvEvento.retEvento.Count() > 0)
                {
                    // The last returned event is used; with two events in retEvento the index is
                    // 1.
                    int count = (retornoEnvEvento.retEvento.Count()) - 1;

                    if (retornoEnvEvento.retEvento[count].infEvento.cStat == "135")
                    {
                        // The letter is stored with id 0 and linked to the caller's document
                        // through fis_documento_id; xJust is the correction text.
                        var cce = new CartaCorrecao()
                        {
                            id = 0,
                            num_seq_evento = retornoEnvEvento.retEvento[count].infEvento.nSeqEvento,
                            protocolo_cce = retornoEnvEvento.retEvento[count].infEvento.nProt,
                            x_correcao = xJust,
                            fis_documento_id = id,
                            Documento = null,
                        };

                        // The serializer names the element after its type, TRetEvento, which is
                        // renamed to retEvento below.
                        var XMLretEvento = FuncoesXml.ObjetoToXML<RetEnvEvento_v1_00.TRetEvento>(retornoEnvEvento.retEvento[count]);
                        // An empty processed-event wrapper is serialized only for its root element
                        // and version; its content is replaced below.
                        var xmlProc = FuncoesXml.ObjetoToXML<ProcEventoNFe_v1_00.TProcEvento>(new ProcEventoNFe_v1_00.TProcEvento()
                        {
                            versao = retornoEnvEvento.versao,
                            evento = new ProcEventoNFe_v1_00.TEvento()
                        });

                        XmlDocument xml = new XmlDocument();
                        xml.LoadXml(xmlAssinado);
                        // The first evento element of the signed request, signature included, is
                        // copied into the processed XML.
                        var xmlenvio = xml.GetElementsByTagName("evento")[0].OuterXml;

                        xml.LoadXml(xmlProc);
                        // The wrapper's first node receives the signed event followed by the
                        // service's event response.
                        xml.FirstChild.InnerXml = xmlenvio + XMLretEvento;
                        xmlAssinado = xml.OuterXml;
                        // The copied evento may already carry the namespace (added above), so it is
                        // added only where missing, here and on retEvento below.
                        xmlAssinado = Regex.Replace(xmlAssinado, "<evento(?! xmlns=)", "<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\"");
                        // Replaces every occurrence of the text TRetEvento, both opening and
                        // closing tags.
                        xmlAssinado = xmlAssinado.Replace("TRetEvento", "retEvento");
                        xmlAssinado = Regex.Replace(xmlAssinado, "<retEvento(?! xmlns=)", "<retEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\"");

                        cce.xml = xmlAssinado;
                        AtualizaDadosSEFAZCartaCorrecao(cce);
                    }
                    // The result comes from the last event even when it is not 135, in which case
                    // nothing is stored.
                    retorno.cStat = retornoEnvEvento.retEvento[count].infEvento.cStat;
                    retorno.xMotivo = retornoEnvEvento.retEvento[count].infEvento.xMotivo;
                }

                else
                {
                    retorno.cStat = retornoEnvEvento.cStat;
                    retorno.xMotivo = retornoEnvEvento.xMotivo;
                }
            }

            else
            {
                retorno.cStat = retornoEnvEvento.cStat;
                retorno.xMotivo = retornoEnvEvento.xMotivo;
            }
            return retorno;
        }
        #endregion
        #region MDe
        /// <summary>
        /// Sends one manifestation event for the MDe and, when the batch is 128, updates the MDe's
        /// situation and event XML and posts the MDe.
        /// </summary>
        private static Retorno RecepcaoEvento(MDe mde, string evento, DateTime dhEvento, string xJust)
        {
            // The generator receives the event code, date and justification; the code that comes
            // back in tpEvento decides which MDe field is filled.
            var xmlPedConf = GeraMDe_v4_00.GeraEventoMDe(_configuracoes.CfgServico, mde, evento, dhEvento, xJust);
            var nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);
            var retornoEnvEvento = nfeServicos.MDeRecepcaoEvento(xmlPedConf, TipoRecepcaoEvento.ManifestacaodestinatarioEmbebido);
            var retorno = new Retorno();
            // With no event returned, or a null list, the batch status and reason are returned
            // unchanged.
            if (retornoEnvEvento.retEvento != null && retornoEnvEvento.retEvento.Count() > 0)
            {
                // For any batch status other than 128 the MDe is not changed or posted, but the
                // first event's status is still returned.
                if (retornoEnvEvento.cStat == "128")
                {
                    // Statuses 135 and 136 both record the manifestation; a tpEvento not listed
                    // below leaves the MDe unchanged but it is still posted.
                    if (retornoEnvEvento.retEvento[0].infEvento.cStat == "135" || retornoEnvEvento.retEvento[0].infEvento.cStat == "136")
                    {
                        if (retornoEnvEvento.retEvento[0].infEvento.tpEvento == "210210")
                        {
                            mde.situacao_manifesto = SituacaoManifestacao.CIENCIA;
                            mde.xml_ciencia = GeraMDe_v4_00.GeraProcEventoMDe(xmlPedConf, retornoEnvEvento);
                        }
                        else if (retornoEnvEvento.retEvento[0].infEvento.tpEvento == "210200")
                        {
                            mde.situacao_manifesto = SituacaoManifestacao.CONFIRMACAO;
                            mde.xml_confirmacao = GeraMDe_v4_00.GeraProcEventoMDe(xmlPedConf, retornoEnvEvento);
                        }
                        else if (retornoEnvEvento.retEvento[0].infEvento.tpEvento == "210220")
                        {
                            mde.situacao_manifesto = SituacaoManifestacao.DESCONHECIMENTO;
                            mde.xml_desconhecimento = GeraMDe_v4_00.GeraProcEventoMDe(xmlPedConf, retornoEnvEvento);
                        }
                        else if (retornoEnvEvento.retEvento[0].infEvento.tpEvento == "210240")
                        {
                            mde.situacao_manifesto = SituacaoManifestacao.OPERACAO_NAO_REALIZADA;
                            mde.xml_op_nao_realizada = GeraMDe_v4_00.GeraProcEventoMDe(xmlPedConf, retornoEnvEvento);
                        }
                    }
                    else if (retornoEnvEvento.retEvento[0].infEvento.cStat == "575")
                    {
                        // Status 575 only sets the situation; no event XML is stored.
                        mde.situacao_manifesto = SituacaoManifestacao.PARTICIPANTE;
                    }
                    // Posted for every batch 128 answer, including event statuses other than 135,
                    // 136 and 575 that leave the MDe unchanged; the update's result is not checked
                    // and Sucess is set regardless.
                    AtualizaDadosSEFAZDFeEvento(mde);
                    retorno.Sucess = true;
                }
                // Status and reason come from the first event even when the batch was not 128.
                retorno.cStat = retornoEnvEvento.retEvento[0].infEvento.cStat;
                retorno.xMotivo = retornoEnvEvento.retEvento[0].infEvento.xMotivo;
            }
            else
            {
                retorno.cStat = retornoEnvEvento.cStat;
                retorno.xMotivo = retornoEnvEvento.xMotivo;
            }

            return retorno;
        }
        /// <summary>
        /// Queries document distribution for the CNPJ from ultNSU onward, posts every returned
        /// document as an MDe for the company id, follows the NSU until the service has nothing
        /// more, then stores the last NSU.
        /// </summary>
        private static Retorno DistribuciaoDFe(int id, string cnpj, string ultNSU)
        {
            // The first query starts at the caller's NSU, which DFe sets to "0" for a search of
            // the last 90 days.
            string arquivoXml = GeraMDe_v4_00.GeraDistribuicaoDFe(_configuracoes.CfgServico, cnpj, ultNSU);

            NFeServicos_v4_00 nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);
            var consultaDFe = nfeServicos.NFeDistribuicaoDFe(arquivoXml);
            var retorno = new Retorno();
            // Only statuses 137 and 138 enter the loop; any other status skips straight to the NSU
            // update and result.
            if (consultaDFe.cStat == "137" || consultaDFe.cStat == "138")
            {
                var brk = false;
                // NSU values are zero-padded digit strings, compared as integers; for example
                // ultNSU 000000000000050 and maxNSU 000000000000120 keep the loop going.
                while (int.Parse(consultaDFe.ultNSU) <= int.Parse(consultaDFe.maxNSU) && !brk)
                {
                    // Only a 138 response carries documents; a 137 response inside the loop just
                    // moves on to the next query.
                    if (consultaDFe.cStat == "138")
                    {
                        retorno.cStat = consultaDFe.cStat;
                        retorno.xMotivo = consultaDFe.xMotivo;
                        // The result keeps the status of the last 138 response handled, not of the
                        // last query made.
                        var lstConsultaDFe = GeraMDe_v4_00.GeraListaMDe(consultaDFe);
                        foreach (var mde in lstConsultaDFe)
                        {
                            mde.sis_empresa_id = id;
                            mde.cnpj_dest = cnpj;

                            //atualiza tabela consulta manifesto
                            AtualizaDadosSEFAZDFe(mde);
                        }
                    }

                    //executa proximo ultNSU
                    arquivoXml = GeraMDe_v4_00.GeraDistribuicaoDFe(_configuracoes.CfgServico, cnpj, consultaDFe.ultNSU);
                    // Each new query starts from the ultNSU just returned, so the loop advances
                    // only as far as the service moves that value.
                    consultaDFe = nfeServicos.NFeDistribuicaoDFe(arquivoXml);

                    // The loop stops once the last NSU equals the maximum and nothing more was
                    // returned, or when the service answers with any other status than 137 or 138.
                    if ((consultaDFe.ultNSU == consultaDFe.maxNSU && consultaDFe.cStat == "137") || (consultaDFe.cStat != "137" && consultaDFe.cStat != "138"))
                    {
                        brk = true;
                    }
                }
            }

            // A response whose ultNSU is the all-zero fifteen-digit string does not overwrite the
            // stored NSU.
            if (consultaDFe.ultNSU != "000000000000000")
            {
                AtualizaUltNSU(id, consultaDFe.ultNSU);
            }

            // When no 138 response was handled, the result takes the status of the last query
            // made.
            if (retorno.cStat == "" || retorno.cStat == null)
            {
                retorno.cStat = consultaDFe.cStat;
                retorno.xMotivo = consultaDFe.xMotivo;
            }

            return retorno;
        }
        /// <summary>
        /// Requests the full NFe for the MDe and, when status 138 returns at least one compressed
        /// document with NFe XML, stores that XML and posts the MDe marked as downloaded.
        /// </summary>
        private static Retorno DownloadNF(MDe mde)
        {
            string arquivoXml = GeraMDe_v4_00.GeraDistribuicaoDFeDownload(_configuracoes.CfgServico, mde);

            NFeServicos_v4_00 nfeServicos = new NFeServicos_v4_00(_configuracoes.CfgServico, true);
            var consultaDFe = nfeServicos.NFeDownloadNf(arquivoXml);
            var retorno = new Retorno();
            // The docZip check avoids building a list from a response that contains no documents.
            if (consultaDFe.cStat == "138" && consultaDFe.loteDistDFeInt.docZip != null && consultaDFe.loteDistDFeInt.docZip.Count() > 0)
            {
                var lstConsultaDFe = GeraMDe_v4_00.GeraListaMDe(consultaDFe);
                // Only the first generated item is read; a null xml_nfe leaves the MDe unchanged
                // and nothing is posted.
                if (lstConsultaDFe[0].xml_nfe != null)
                {
                    mde.xml_nfe = lstConsultaDFe[0].xml_nfe;
                    mde.is_download = true;
                    mde.versao = lstConsultaDFe[0].versao;
                    AtualizaDadosSEFAZDFeEvento(mde);
                }
            }
            // The service status is returned whether or not the MDe was updated.
            retorno.cStat = consultaDFe.cStat;
            retorno.xMotivo = consultaDFe.xMotivo;
            return retorno;
        }
        #endregion


        #region PROPRIEDADES PUBLICAS
        #region NFe
        /// <summary>
        /// Each public entry point reloads the configuration before running its workflow, so
        /// configuration file changes apply from the next call.
        /// </summary>
        public static Retorno Processar(XML XML)
        {
            try
            {
                CarregarConfiguracao();
                return ProcessarNFe(XML);
            }
            catch (Exception ex)
            {
                // Every exception, including configuration, certificate, XML or HTTP failures,
                // becomes status 999 with the exception message as the reason.
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        public static Retorno Cancelar(XML XML, string xJust, string data)
        {
            try
            {
                CarregarConfiguracao();
                return CancelarNFe(XML, xJust, data);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        public static Retorno Inutilizar(XML XML, string xJust, string data, int id)
        {
            try
            {
                CarregarConfiguracao();
                return InutilizarNFe(XML, xJust, data, id);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        /// <summary>
        /// Queries a key with no justification or date, so any cancellation found is stored with
        /// the fixed justification text and the event registration date.
        /// </summary>
        public static Retorno Consultar(string chave, string xmlenvio)
        {
            try
            {
                CarregarConfiguracao();
                // xmlenvio must hold an authorization batch layout, because the status 100 branch
                // signs its last NFe again.
                return ConsultarChaveNFe(chave, null, null, xmlenvio);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        public static Retorno Correcao(XML XML, int id, string xJust, string data)
        {
            try
            {
                CarregarConfiguracao();
                return CartaCorrecao(XML, id, xJust, data);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        #endregion
        #region MDe

        /// <summary>
        /// The XML argument is not used; the query depends only on the company id, CNPJ and NSU.
        /// </summary>
        public static Retorno DFe(XML XML, int id, string cnpj, string ultNSU, bool ult90dias)
        {
            try
            {
                CarregarConfiguracao();

                // Restarting from NSU 0 asks the service for the documents it still holds for the
                // CNPJ instead of continuing from the stored NSU.
                if (ult90dias)
                {
                    ultNSU = "0";
                }

                return DistribuciaoDFe(id, cnpj, ultNSU);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        /// <summary>
        /// Passes the event code, date and justification to RecepcaoEvento, which updates and posts
        /// the MDe according to the service answer.
        /// </summary>
        public static Retorno DFeEvento(MDe mde, string evento, DateTime dhEvento, string xJust)
        {
            try
            {
                CarregarConfiguracao();
                return RecepcaoEvento(mde, evento, dhEvento, xJust);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        /// <summary>
        /// Downloads the NFe for an MDe already known from distribution, using the fields
        /// GeraDistribuicaoDFeDownload reads from it.
        /// </summary>
        public static Retorno DFeDownloadNF(MDe mde)
        {
            try
            {
                CarregarConfiguracao();
                return DownloadNF(mde);
            }
            catch (Exception ex)
            {
                return new Retorno() { cStat = "999", xMotivo = ex.Message, Sucess = false };
            }
        }
        #endregion
        #endregion


    }
}
