/*
 * Sends CT-e requests to the SEFAZ web services and turns each reply into a typed result object.
 * The constructor loads the client certificate once, and every public method then follows the same
 * steps. It turns the configured version into text and sets the SOAP header namespace only for
 * version ve200. It wraps the request XML in an envelope with GeraSOAPServico and asks the static
 * EnderecadorCTe to resolve endpoints before reading an end* field. It then posts with the
 * certificate, takes the reply element three levels down, and deserializes it. SalvarArquivoXml
 * may save the request and reply to disk around the call.
 */
using System;
using System.IO;
using System.Xml;
using SEFAZ.Servicos.Classes.Utils;

namespace SEFAZ.Servicos.Sefaz
{
    public class CTeServicos
    {
        /// <summary>
        /// Loaded once in the constructor and reused for every request, so a changed certificate
        /// needs a new instance.
        /// </summary>
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificado;
        private readonly ConfiguracaoServicoCTe _cFgServico;
        /// <summary>
        /// Directory of the running assembly; SalvarArquivoXml uses it only when no save directory
        /// is configured.
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// Expects cFgServico and its Certificado to be non-null, since both are dereferenced at
        /// once.
        /// </summary>
        public CTeServicos(ConfiguracaoServicoCTe cFgServico)
        {
            _cFgServico = cFgServico;

            // A null or empty file path selects the certificate store, looked up by serial number.
            // Otherwise the certificate is loaded from that file; the password goes to both calls.
            _certificado = string.IsNullOrEmpty(_cFgServico.Certificado.Arquivo)
                ? CertificadoDigital.ObterDoRepositorio(_cFgServico.Certificado.Serial, _cFgServico.Certificado.Senha)
                : CertificadoDigital.ObterDeArquivo(_cFgServico.Certificado.Arquivo, _cFgServico.Certificado.Senha);

            _path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Does nothing unless SalvarXmlServicos is set, so callers can call it on every request
        /// without checking the flag.
        /// </summary>
        private void SalvarArquivoXml(string nomeArquivo, string xmlString)
        {
            if (!_cFgServico.SalvarXmlServicos)
                return;

            // The name is joined to the directory with a backslash, so a directory ending in a
            // separator gets a doubled one. The StreamWriter overwrites any file with the same
            // name, and WriteLine adds a trailing newline. Example: lot 15 with no directory set
            // gives "<assembly dir>\15-env-lot.xml".
            using (var sw = new StreamWriter((string.IsNullOrEmpty(_cFgServico.DiretorioSalvarXml)
                ? _path
                : _cFgServico.DiretorioSalvarXml) + "\\" + nomeArquivo))
                sw.WriteLine(xmlString);
        }

        /// <summary>
        /// Picks the SOAP action name for the service and passes the state code as the decimal text
        /// of the cUF enum value, plus tpAmb as an integer.
        /// </summary>
        public string GeraSOAPServico(ServicoCTe servico, TipoRecepcaoEvento tipoRecepcaoEvento, string versaoServico, string xml)
        {
            switch (servico)
            {
                case ServicoCTe.CteStatusServico:
                    return SoapMessage.SoapXmlMessageCTe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteStatusServico");
                case ServicoCTe.CteRecepcao:
                    return SoapMessage.SoapXmlMessageCTe(
                       ((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRecepcao"
                    );
                case ServicoCTe.CteRetRecepcao:
                    return SoapMessage.SoapXmlMessageCTe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRetRecepcao");
                case ServicoCTe.CteConsultaProtocolo:
                    // The protocol lookup uses the action name "CteConsulta", not the enum
                    // member's name.
                    return SoapMessage.SoapXmlMessageCTe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteConsulta");
                case ServicoCTe.CteInutilizacao:
                    return SoapMessage.SoapXmlMessageCTe(
                        ((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteInutilizacao");
                case ServicoCTe.RecepcaoEvento: //EventosCTe
                    return SoapMessage.SoapXmlMessageCTe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRecepcaoEvento");
                // Any other service gives an empty string. The caller then posts an empty body
                // instead of failing here.
                default:
                    return "";
            }
        }
        /// <summary>
        /// Queries the service status. The request has no key of its own, so the saved files are
        /// named by the local time to the second.
        /// </summary>
        public RetConsStatServCTe_v2_00.TRetConsStatServ CTeStatusServico(string xml)
        {
            string retornoWSString = string.Empty;
            try
            {
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.CteStatusServico, _cFgServico.VersaoCteStatusServico);
                string metodo = "";
                string cabMsg = "";
                // For any version other than ve200, cabMsg stays empty and is posted that way.
                if (_cFgServico.VersaoCteStatusServico == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico/cteStatusServicoCT";
                }
                metodo = GeraSOAPServico(ServicoCTe.CteStatusServico, TipoRecepcaoEvento.Nenhum, versao, xml);
                // Must run before endStatusServico is read, because this call fills the endpoint
                // fields for the configured state, environment and emission type.
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);

                var oCTeStatusServico = new SefazWebRequest();

                // Two calls in the same second write to the same file name, and the later one
                // replaces the earlier.
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-ped-sta.xml", xml);

                retornoWSString = oCTeStatusServico.RequestWebService(EnderecadorCTe.endStatusServico, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                // Walks down three levels through last children: the document's last child, its
                // last child, then that child's last child. This assumes the reply nests that
                // deep. A shallower reply gives null here and a NullReferenceException on the next
                // line.
                var raiz = xmlDoc.LastChild.LastChild.LastChild;
                var raizString = raiz.InnerXml;
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-sta.xml", raizString);
                // InnerXml is used, so the wrapper element is dropped and only its content is
                // deserialized.
                return (RetConsStatServCTe_v2_00.TRetConsStatServ)FuncoesXml.XmlToObjeto<RetConsStatServCTe_v2_00.TRetConsStatServ>(raiz.InnerXml);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a batch of CT-e documents. The request is parsed first so its idLote can name the
        /// saved files.
        /// </summary>
        public RetEnviCTe_v2_00.TRetEnviCTe CTeRecepcao(string xml)
        {
            string retornoWSString = string.Empty;

            try
            {
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.CteRecepcao, _cFgServico.VersaoCteRecepcao);
                string metodo = "";
                string cabMsg = "";
                if (_cFgServico.VersaoCteRecepcao == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao/cteRecepcaoLote";
                }
                metodo = GeraSOAPServico(ServicoCTe.CteRecepcao, TipoRecepcaoEvento.Nenhum, versao, xml);

                // Obtem o endereco do serviço que será usado no dispositivo de comunicação
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);

                var oCTeRecepcao = new SefazWebRequest();

                // A request that does not parse as TEnviCTe fails here, before anything is sent.
                var oEnvCTe = (EnviCTe_v2_00.TEnviCTe)FuncoesXml.XmlToObjeto<EnviCTe_v2_00.TEnviCTe>(xml);
                SalvarArquivoXml(oEnvCTe.idLote + "-env-lot.xml", xml);

                retornoWSString = oCTeRecepcao.RequestWebService(EnderecadorCTe.endRecepcao, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                var oRetCTe = xmlDoc.LastChild.LastChild.LastChild;

                // The saved reply uses OuterXml and so keeps the wrapper element. What is
                // deserialized below is InnerXml, without it.
                var oRetCTeString = oRetCTe.OuterXml;
                SalvarArquivoXml(oEnvCTe.idLote + "-rec.xml", oRetCTeString);

                return (RetEnviCTe_v2_00.TRetEnviCTe)FuncoesXml.XmlToObjeto<RetEnviCTe_v2_00.TRetEnviCTe>(oRetCTe.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks for the processing result of a batch receipt. The saved files are named by the
        /// receipt number nRec.
        /// </summary>
        public RetConsReciCTe_v2_00.TRetConsReciCTe CTeRetRecepcao(string xml)
        {
            string retornoWSString = string.Empty;

            try
            {
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.CteRetRecepcao, _cFgServico.VersaoCteRetRecepcao);
                string metodo = "";
                string cabMsg = "";
                if (_cFgServico.VersaoCteRetRecepcao == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao/cteRetRecepcao";
                }
                metodo = GeraSOAPServico(ServicoCTe.CteRetRecepcao, TipoRecepcaoEvento.Nenhum, versao, xml);
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);

                var oCTeRetRecepcao = new SefazWebRequest();

                // Parsing the request gives the receipt number used in both file names.
                var oConsReciCTe = (ConsReciCTe_v2_00.TConsReciCTe)FuncoesXml.XmlToObjeto<ConsReciCTe_v2_00.TConsReciCTe>(xml);
                SalvarArquivoXml(oConsReciCTe.nRec + "-ped-rec.xml", xml);

                // endRetRecepcao is only valid after the obterEnderecoWebService call above.
                retornoWSString = oCTeRetRecepcao.RequestWebService(EnderecadorCTe.endRetRecepcao, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                var raiz = xmlDoc.LastChild.LastChild.LastChild;
                var raizString = raiz.InnerXml;

                SalvarArquivoXml(oConsReciCTe.nRec + "-pro-rec.xml", raizString);

                var result = (RetConsReciCTe_v2_00.TRetConsReciCTe)FuncoesXml.XmlToObjeto<RetConsReciCTe_v2_00.TRetConsReciCTe>(raiz.InnerXml);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks a CT-e's status by its access key. Before saving and deserializing the reply, it
        /// swaps short signature algorithm names for their full identifiers.
        /// </summary>
        public RetConsSitCTe_v2_00.TRetConsSitCTe CTeConsultaProtocolo(string xml)
        {
            string retornoWSString = string.Empty;

            try
            {
                string retorno = "";
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.CteConsultaProtocolo, _cFgServico.VersaoCteConsultaProtocolo);
                string metodo = "";
                string cabMsg = "";
                if (_cFgServico.VersaoCteConsultaProtocolo == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta/cteConsultaCT";
                }
                metodo = GeraSOAPServico(ServicoCTe.CteConsultaProtocolo, TipoRecepcaoEvento.Nenhum, versao, xml);

                // Obtem o endereco do serviço que será usado no dispositivo de comunicação
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);

                var oCTeConsultaProtocolo = new SefazWebRequest();
                // chCTe from the request names both saved files, so a repeated query on the same
                // key overwrites them.
                var oConsSitCTe = (ConsSitCTe_v2_00.TConsSitCTe)FuncoesXml.XmlToObjeto<ConsSitCTe_v2_00.TConsSitCTe>(xml);

                SalvarArquivoXml(oConsSitCTe.chCTe + "-ped-sit.xml", xml);

                retornoWSString = oCTeConsultaProtocolo.RequestWebService(EnderecadorCTe.endConsulta, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                var raiz = xmlDoc.LastChild.LastChild.LastChild;

                // retorno holds the reply content after the substitutions and is what gets both
                // saved and deserialized.
                retorno = raiz.InnerXml;
                // Each Replace matches the exact text, including the space before "/>". Attributes
                // written any other way pass through unchanged.
                retorno = retorno.Replace("<Transform Algorithm=\"enveloped-signature\" />",
                    "<Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\"/>");
                retorno = retorno.Replace("<SignatureMethod Algorithm=\"rsa-sha1\" />", "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>");
                retorno = retorno.Replace("<DigestMethod Algorithm=\"sha1\" />", "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>");

                SalvarArquivoXml(oConsSitCTe.chCTe + "-sit.xml", retorno);

                var result = (RetConsSitCTe_v2_00.TRetConsSitCTe)FuncoesXml.XmlToObjeto<RetConsSitCTe_v2_00.TRetConsSitCTe>(retorno);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a request to void a range of numbers. Here the request is parsed and saved before
        /// the endpoint is resolved, the reverse of the other methods; the result is the same.
        /// </summary>
        public RetInutCTe_v2_00.TRetInutCTe CTeInutilizacao(string xml)
        {
            string retornoWSString = string.Empty;

            try
            {
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.CteInutilizacao, _cFgServico.VersaoCteInutilizacao);
                string metodo = "";
                string cabMsg = "";
                if (_cFgServico.VersaoCteInutilizacao == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao/cteInutilizacaoCT";
                }
                metodo = GeraSOAPServico(ServicoCTe.CteInutilizacao, TipoRecepcaoEvento.Nenhum, versao, xml);

                var oInutCTe = (InutCTe_v2_00.TInutCTe)FuncoesXml.XmlToObjeto<InutCTe_v2_00.TInutCTe>(xml);
                // infInut.Id names both files, so infInut must be present or this throws before
                // any request is sent.
                SalvarArquivoXml(oInutCTe.infInut.Id + "-ped-inu.xml", xml);

                // Obtem o endereco do serviço que será usado no dispositivo de comunicação
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);

                var oCTeInutilizacao = new SefazWebRequest();
                retornoWSString = oCTeInutilizacao.RequestWebService(EnderecadorCTe.endInutilizacao, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                var raiz = xmlDoc.LastChild.LastChild.LastChild;
                var raizString = raiz.InnerXml;
                SalvarArquivoXml(oInutCTe.infInut.Id + "-inu.xml", raizString);
                var result = (RetInutCTe_v2_00.TRetInutCTe)FuncoesXml.XmlToObjeto<RetInutCTe_v2_00.TRetInutCTe>(raiz.InnerXml);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends an event using the EventoCTe types to the general event endpoint.
        /// tipoRecepcaoEvento is passed on to GeraSOAPServico only.
        /// </summary>
        public RetEventoCTe_v2_00.TRetEvento CTeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            string retornoWSString = string.Empty;

            try
            {
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);
                string metodo = "";
                string cabMsg = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcaoEvento";
                }
                metodo = GeraSOAPServico(ServicoCTe.RecepcaoEvento, tipoRecepcaoEvento, versao, xml);
                var oEventoCTe = (EventoCTe_v2_00.TEvento)FuncoesXml.XmlToObjeto<EventoCTe_v2_00.TEvento>(xml);
                // Request and reply files are both keyed by the CT-e key, so several events on one
                // CT-e overwrite each other's files.
                SalvarArquivoXml(oEventoCTe.infEvento.chCTe + "-ped-eve.xml", xml);
                // Obtem o endereco do serviço que será usado no dispositivo de comunicação
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);

                var oCTeRecepcaoEvento = new SefazWebRequest();
                retornoWSString = oCTeRecepcaoEvento.RequestWebService(EnderecadorCTe.endRecepcaoEvento, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                var raiz = xmlDoc.LastChild.LastChild.LastChild;
                var raizString = raiz.InnerXml;
                SalvarArquivoXml(oEventoCTe.infEvento.chCTe + "-eve.xml", raizString);
                // The reply content must match RetEventoCTe_v2_00.TRetEvento, or deserialization
                // fails.
                var result = (RetEventoCTe_v2_00.TRetEvento)FuncoesXml.XmlToObjeto<RetEventoCTe_v2_00.TRetEvento>(raiz.InnerXml);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same steps as CTeRecepcaoEvento, but it uses the RetConsSitCTe_v2_00 event types and
        /// posts to endCancelamento instead of the general event endpoint.
        /// </summary>
        public RetConsSitCTe_v2_00.TRetEvento CTeRecepcaoEventoCancelamento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            string retornoWSString = string.Empty;

            try
            {
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);
                string metodo = "";
                string cabMsg = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcaoEvento";
                }
                metodo = GeraSOAPServico(ServicoCTe.RecepcaoEvento, tipoRecepcaoEvento, versao, xml);
                // The request is parsed as RetConsSitCTe_v2_00.TEvento, so its layout must match
                // that type for infEvento.chCTe to be read.
                var oEventoCTe = (RetConsSitCTe_v2_00.TEvento)FuncoesXml.XmlToObjeto<RetConsSitCTe_v2_00.TEvento>(xml);
                SalvarArquivoXml(oEventoCTe.infEvento.chCTe + "-ped-eve.xml", xml);
                // Obtem o endereco do serviço que será usado no dispositivo de comunicação
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var oCTeRecepcaoEvento = new SefazWebRequest();
                // endCancelamento is filled by the same obterEnderecoWebService call as the other
                // endpoints.
                retornoWSString = oCTeRecepcaoEvento.RequestWebService(EnderecadorCTe.endCancelamento, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                var raiz = xmlDoc.LastChild.LastChild.LastChild;
                var raizString = raiz.InnerXml;
                // The reply file uses the same "-eve.xml" suffix as the other event methods. A
                // cancellation and another event on one key therefore share file names.
                SalvarArquivoXml(oEventoCTe.infEvento.chCTe + "-eve.xml", raizString);
                var result = (RetConsSitCTe_v2_00.TRetEvento)FuncoesXml.XmlToObjeto<RetConsSitCTe_v2_00.TRetEvento>(raiz.InnerXml);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Uses the same types and file names as the cancellation method, but posts to the general
        /// event endpoint endRecepcaoEvento.
        /// </summary>
        public RetConsSitCTe_v2_00.TRetEvento CTeRecepcaoEventoCartaCorrecao(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            string retornoWSString = string.Empty;

            try
            {
                var versao = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);
                string metodo = "";
                string cabMsg = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve200)
                {
                    cabMsg = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcaoEvento";
                }
                metodo = GeraSOAPServico(ServicoCTe.RecepcaoEvento, tipoRecepcaoEvento, versao, xml);
                // The request must deserialize as RetConsSitCTe_v2_00.TEvento, the same type the
                // cancellation method expects.
                var oEventoCTe = (RetConsSitCTe_v2_00.TEvento)FuncoesXml.XmlToObjeto<RetConsSitCTe_v2_00.TEvento>(xml);
                SalvarArquivoXml(oEventoCTe.infEvento.chCTe + "-ped-eve.xml", xml);
                // Obtem o endereco do serviço que será usado no dispositivo de comunicação
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis);

                var oCTeRecepcaoEvento = new SefazWebRequest();
                retornoWSString = oCTeRecepcaoEvento.RequestWebService(EnderecadorCTe.endRecepcaoEvento, metodo, cabMsg, _certificado);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(retornoWSString);

                // Uses the same three-level walk as the other methods. Only the inner content of
                // the reply element is saved and deserialized.
                var raiz = xmlDoc.LastChild.LastChild.LastChild;
                var raizString = raiz.InnerXml;
                SalvarArquivoXml(oEventoCTe.infEvento.chCTe + "-eve.xml", raizString);
                var result = (RetConsSitCTe_v2_00.TRetEvento)FuncoesXml.XmlToObjeto<RetConsSitCTe_v2_00.TRetEvento>(raiz.InnerXml);

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
