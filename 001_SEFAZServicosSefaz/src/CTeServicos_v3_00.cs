/*
 * Sends CT-e requests (service status, batch submission, CT-e OS submission, receipt query,
 * protocol query, number voiding and events) to the SEFAZ web services and turns each reply into a
 * typed result object. Each service method follows the same path. It picks the version string and
 * SOAP namespace from the configuration, wraps the XML through GeraSOAPServico and resolves
 * endpoints through EnderecadorCTe. It then saves the request through SalvarArquivoXml, posts it
 * with the certificate loaded in the constructor, takes the result node from the SOAP reply, saves
 * it and deserializes it. Saved files are named by a timestamp, lot id, CT-e key, receipt number
 * or voiding Id, depending on the service.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SEFAZ.Servicos.Classes.Utils;

namespace SEFAZ.Servicos.Sefaz
{
    /// <summary>
    /// The certificate is loaded once by the constructor and reused for every request. UF,
    /// environment, emission type, service versions and save options are read from _cFgServico on
    /// each call.
    /// </summary>
    public class CTeServicos_v3_00
    {
        /// <summary>
        /// Passed with every SefazWebRequest call, so every service request is made under this one
        /// certificate.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        private readonly ConfiguracaoServicoCTe _cFgServico;
        readonly string _path;

        /// <summary>
        /// Loads the certificate from the certificate store by serial and password when Arquivo is
        /// null or empty. Otherwise it reads that file with the same password.
        /// </summary>
        public CTeServicos_v3_00(ConfiguracaoServicoCTe cFgServico)
        {
            _cFgServico = cFgServico;
            _certificado = String.IsNullOrEmpty(_cFgServico.Certificado.Arquivo) ? CertificadoDigital.ObterDoRepositorio(_cFgServico.Certificado.Serial, _cFgServico.Certificado.Senha) : CertificadoDigital.ObterDeArquivo(_cFgServico.Certificado.Arquivo, _cFgServico.Certificado.Senha);
            _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Gets the certificate through the A3 helper from the whole certificate configuration,
        /// instead of choosing between the store and a file.
        /// </summary>
        public CTeServicos_v3_00(ConfiguracaoServicoCTe cFgServico, bool IsA3)
        {
            _cFgServico = cFgServico;
            _certificado = DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(cFgServico.Certificado);
            _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Writes request or reply XML to disk only when SalvarXmlServicos is on. It writes to
        /// DiretorioSalvarXml when that is set, else to a default folder derived from where the
        /// assembly runs.
        /// </summary>
        private void SalvarArquivoXml(string nomeArquivo, string xmlString)
        {
            if (!_cFgServico.SalvarXmlServicos)
                return;

            // Takes the first three characters of the folder of the assembly's first module and
            // appends XML. For a Windows path such as C:\App\bin this keeps the drive root C:\ and
            // gives C:\XML.
            var dirBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules().First().FullyQualifiedName);
            dirBase = dirBase.Substring(0, 3);
            dirBase += @"XML";
            
            // The default folder is created even when DiretorioSalvarXml is set. A configured
            // folder is not created here, so it must already exist or the StreamWriter throws.
            if (!Directory.Exists(dirBase))
                Directory.CreateDirectory(dirBase);
            // The path is joined with a backslash, and StreamWriter overwrites an existing file. A
            // second save under the same name replaces the first, for example two status requests
            // within one second, or two events for one CT-e.
            using (var sw = new StreamWriter(
                (String.IsNullOrEmpty(_cFgServico.DiretorioSalvarXml) ? dirBase : _cFgServico.DiretorioSalvarXml) + "\\" +
                nomeArquivo))
                sw.WriteLine(xmlString);
        }

        /// <summary>
        /// Maps the service to its SOAP operation name and builds the envelope from the numeric UF
        /// code, the environment code, the version string and the payload. Services not handled
        /// below get an empty string instead of an envelope.
        /// </summary>
        public string GeraSOAPServico(ServicoCTe servico, TipoRecepcaoEvento tipoRecepcaoEvento, string versaoServico, string xml)
        {
            // The UF enum value, cast to byte and printed in decimal, is the UF code placed in the
            // envelope.
            byte cUFNumber = (byte)_cFgServico.cUF;

                switch (servico)
                {
                    case (ServicoCTe.CteStatusServico):
                        return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteStatusServico");
                    case (ServicoCTe.CteRecepcao):
                        // Version 2.00 always gets the CteRecepcao operation. The CT-e OS text
                        // check below is reached only for other versions.
                        if (_cFgServico.VersaoCteRecepcao == VersaoServico.ve200)
                            return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRecepcao");
                        else
                        {
                            // Batch submission always builds its envelope through this branch,
                            // even when the caller is CTeOSRecepcao, so the XML text itself
                            // decides the operation name. A payload holding a CTeOS element gets
                            // the CteRecepcaoOS operation.
                            if (xml.Contains("<CTeOS")) //nao podemos tirar isso daqui, pois será chamado sempre em CTeRecepcao, mesmo se o caller for CTeRecepcaoOS
                                return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRecepcaoOS");
                            else
                                return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRecepcao");
                        }
                    case (ServicoCTe.CteRetRecepcao):
                        return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRetRecepcao");
                    // The protocol query is sent under the CteConsulta operation name rather than
                    // one matching the enum member.
                    case (ServicoCTe.CteConsultaProtocolo):
                        return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteConsulta");
                    case (ServicoCTe.CteInutilizacao):
                        return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteInutilizacao");
                    case (ServicoCTe.RecepcaoEvento):

                        return SoapMessage.SoapXmlMessageCTe(cUFNumber.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "CteRecepcaoEvento");
                    default:
                        return "";
                }
        }

        #region CteStatusServico

        /// <summary>
        /// Queries whether the status service is up. The request carries no key or number, so both
        /// saved files are named by a timestamp to the second.
        /// </summary>
        public RetConsStatServCTe_v2_00.TRetConsStatServ CTeStatusServico(string xml)
        {
            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string

                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.CteStatusServico, _cFgServico.VersaoCteStatusServico);

                var envelopeSoap = "";
                //Na versão 2.00 (CTe) foi alterada a definição do namespace
                string NS = "";
                // Only versions 2.00 and 3.00 get a SOAP namespace here. Any other configured
                // version is sent with an empty one.
                if (_cFgServico.VersaoCteStatusServico == VersaoServico.ve200 || _cFgServico.VersaoCteStatusServico == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico/cteStatusServicoCT";
                else
                    NS = "";


                // The envelope is built before the endpoint is known; the namespace chosen above
                // travels separately to RequestWebService.
                envelopeSoap = GeraSOAPServico(ServicoCTe.CteStatusServico, TipoRecepcaoEvento.Nenhum, versaoServico, xml);

                // The return value is not used. The address is read next from
                // EnderecadorCTe.endStatusServico, so this call, keyed on UF, environment and
                // emission type, has to run before that read.
                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // For example, a request at 14:05:09 produces a name ending 140509-ped-sta.xml,
                // and the reply saved below ends in -sta.xml.
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-ped-sta.xml", xml);
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endStatusServico, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                // Descends three levels by last child, from the SOAP envelope to its body to the
                // response element. This relies on each wanted node being the last child at its
                // level.
                var nodeResultado = documento.LastChild.LastChild.LastChild;

                var resultadoStatusServico = nodeResultado.InnerXml;
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-sta.xml", resultadoStatusServico);

                // The typed result is built from the contents of the result node, the same text
                // just saved.
                return FuncoesXml.XmlToObjeto<RetConsStatServCTe_v2_00.TRetConsStatServ>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                // Any failure, from parsing the reply to the web request itself, reaches the
                // caller; no partial result is returned.
                throw ex;
            }
        }

        #endregion

        #region CteRecepcao

        /// <summary>
        /// Submits a lot of CT-e. Both saved files are named by the idLote read from the request,
        /// so the request has to deserialize as a lot of the configured version.
        /// </summary>
        public RetEnviCTe_v3_00.TRetEnviCTe CTeRecepcao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string
                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.CteRecepcao, _cFgServico.VersaoCteRecepcao);

                var envelopeSoap = "";
                string nomeArquivo = "";

                string NS = "";
                if (_cFgServico.VersaoCteRecepcao == VersaoServico.ve200 || _cFgServico.VersaoCteRecepcao == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao/cteRecepcaoLote";
                else
                    NS = "";

                envelopeSoap = GeraSOAPServico(ServicoCTe.CteRecepcao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // Version 2.00 reads idLote through the 2.00 lot type; every other version uses
                // the 3.00 type.
                if (_cFgServico.VersaoCteRecepcao == VersaoServico.ve200)
                    nomeArquivo = FuncoesXml.XmlToObjeto<EnviCTe_v2_00.TEnviCTe>(xml).idLote;
                else
                    nomeArquivo = FuncoesXml.XmlToObjeto<EnviCTe_v3_00.TEnviCTe>(xml).idLote;

                // With idLote 42, the request is saved as 42-env-lot.xml and the reply as
                // 42-rec.xml.
                SalvarArquivoXml(nomeArquivo + "-env-lot.xml", xml);
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endRecepcao, envelopeSoap, NS, _certificado);
                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                var nodeResultado = documento.LastChild.LastChild.LastChild;

                // The saved reply keeps the result element itself (OuterXml), while the returned
                // object is built from its contents (InnerXml).
                var resultadoCteRecepcao = nodeResultado.OuterXml;
                SalvarArquivoXml(nomeArquivo + "-rec.xml", resultadoCteRecepcao);

                return FuncoesXml.XmlToObjeto<RetEnviCTe_v3_00.TRetEnviCTe>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region CteOSRecepcao

        /// <summary>
        /// Submits a single CT-e OS. It reuses the batch version, namespace and SOAP branch but
        /// posts to the CT-e OS endpoint, and it names the files by the document key instead of a
        /// lot id.
        /// </summary>
        public RetCTeOS_v3_00.TRetCTeOS CTeOSRecepcao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string

                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.CteRecepcao, _cFgServico.VersaoCteRecepcao);

                var nomeArquivo = "";

                var envelopeSoap = "";
                string NS = "";
                if (_cFgServico.VersaoCteRecepcao == VersaoServico.ve200 || _cFgServico.VersaoCteRecepcao == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao/cteRecepcaoLote";
                else
                    NS = "";

                // Goes through the CteRecepcao branch of GeraSOAPServico. With a version other
                // than 2.00, the <CTeOS text in the payload selects the CteRecepcaoOS operation;
                // with 2.00 the operation stays CteRecepcao.
                envelopeSoap = GeraSOAPServico(ServicoCTe.CteRecepcao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // A CT-e OS is not sent in a batch, so its key (the infCte Id without "CTe") names
                // the files.
                var documentoOS = new XmlDocument();
                documentoOS.LoadXml(xml);
                // Requires an infCte element, and takes the first one found. Its Id needs at least
                // three characters: with no such element the cast result is null and the call
                // throws, and a shorter Id makes Substring throw, before anything is sent.
                nomeArquivo = ((XmlElement)documentoOS.GetElementsByTagName("infCte")[0]).GetAttribute("Id").Substring(3);
                SalvarArquivoXml(nomeArquivo + "-env-lot.xml", xml);
                // Posts to the CT-e OS address while keeping the batch namespace chosen above.
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endRecepcaoCTeOS, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                var nodeResultado = documento.LastChild.LastChild.LastChild;

                // As in CTeRecepcao, the file keeps the whole result element while deserialization
                // uses only its contents.
                var resultadoCteRecepcao = nodeResultado.OuterXml;
                SalvarArquivoXml(nomeArquivo + "-rec.xml", resultadoCteRecepcao);

                return FuncoesXml.XmlToObjeto<RetCTeOS_v3_00.TRetCTeOS>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region CteRetRecepcao

        /// <summary>
        /// Asks for the processing result of a submitted lot by receipt number. With nRec 123, the
        /// request is saved as 123-ped-rec.xml and the reply as 123-pro-rec.xml.
        /// </summary>
        public RetConsReciCTe_v3_00.TRetConsReciCTe CTeRetRecepcao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string
                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.CteRetRecepcao, _cFgServico.VersaoCteRetRecepcao);

                var envelopeSoap = "";
                //Na versão 2.00 (CTe) foi alterada a definição do namespace
                string NS = "";
                if (_cFgServico.VersaoCteRetRecepcao == VersaoServico.ve200 || _cFgServico.VersaoCteRetRecepcao == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao/cteRetRecepcao";
                else
                    NS = "";

                envelopeSoap = GeraSOAPServico(ServicoCTe.CteRetRecepcao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // Parsed only to read nRec for the file names; the envelope was already built from
                // the raw XML.
                var ConsReciCTe = FuncoesXml.XmlToObjeto<ConsReciCTe_v3_00.TConsReciCTe>(xml);

                SalvarArquivoXml(ConsReciCTe.nRec + "-ped-rec.xml", xml);
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endRetRecepcao, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                var nodeResultado = documento.LastChild.LastChild.LastChild;

                var resultadoCteRetRecepcao = nodeResultado.InnerXml;
                SalvarArquivoXml(ConsReciCTe.nRec + "-pro-rec.xml", resultadoCteRetRecepcao);

                return FuncoesXml.XmlToObjeto<RetConsReciCTe_v3_00.TRetConsReciCTe>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region CteConsultaProtocolo

        /// <summary>
        /// Queries a CT-e's situation by its key. On success the ref argument is replaced by the
        /// reply XML after the rewrites below, so the caller gets that text as well as the typed
        /// object. If any step throws, xml still holds the request.
        /// </summary>
        public RetConsSitCTe_v3_00.TRetConsSitCTe CTeConsultaProtocolo(ref string xml)
        {

            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string
                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.CteConsultaProtocolo, _cFgServico.VersaoCteConsultaProtocolo);

                var envelopeSoap = "";
                //Na versão 2.00 (CTe) foi alterada a definição do namespace
                string NS = "";
                if (_cFgServico.VersaoCteConsultaProtocolo == VersaoServico.ve200 || _cFgServico.VersaoCteConsultaProtocolo == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta/cteConsultaCT";
                else
                    NS = "";

                envelopeSoap = GeraSOAPServico(ServicoCTe.CteConsultaProtocolo, TipoRecepcaoEvento.Nenhum, versaoServico, xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // Parsed only for chCTe, which names the request file and the reply file.
                var consSitCTe = FuncoesXml.XmlToObjeto<ConsSitCTe_v3_00.TConsSitCTe>(xml);

                SalvarArquivoXml(consSitCTe.chCTe + "-ped-sit.xml", xml);
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endConsulta, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);


                // Takes the contents of the result node as text, since the rewrites below work on
                // the string, not on the DOM.
                var xmlRetornoString = documento.LastChild.LastChild.LastChild.InnerXml;

                // Rewrites the short Algorithm values of Transform, SignatureMethod and
                // DigestMethod into full XML-DSig identifiers before saving and deserializing.
                // Matching is on exact text, so only these forms, with a space before the closing
                // slash, are rewritten; for example <DigestMethod Algorithm="sha1" /> becomes the
                // full identifier with no space.
                xmlRetornoString = xmlRetornoString.Replace(@"<Transform Algorithm=""enveloped-signature"" />",
                    @"<Transform Algorithm=""http://www.w3.org/2000/09/xmldsig#enveloped-signature""/>");
                xmlRetornoString = xmlRetornoString.Replace(@"<SignatureMethod Algorithm=""rsa-sha1"" />",
                    @"<SignatureMethod Algorithm=""http://www.w3.org/2000/09/xmldsig#rsa-sha1""/>");
                xmlRetornoString = xmlRetornoString.Replace(@"<DigestMethod Algorithm=""sha1"" />",
                    @"<DigestMethod Algorithm=""http://www.w3.org/2000/09/xmldsig#sha1""/>");

                SalvarArquivoXml(consSitCTe.chCTe + "-sit.xml", xmlRetornoString);

                // Deserialized from the rewritten string, so the typed object and the saved file
                // match the text handed back through xml.
                var retConsSitCTe = FuncoesXml.XmlToObjeto<RetConsSitCTe_v3_00.TRetConsSitCTe>(xmlRetornoString);

                // Assigned only after deserialization succeeds, which keeps the caller's request
                // text intact on failure.
                xml = xmlRetornoString;

                return retConsSitCTe;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region CteInutilizacao

        /// <summary>
        /// Requests voiding of a range of CT-e numbers. Both files are named by the infInut Id of
        /// the request, with -ped-inu.xml for the request and -inu.xml for the reply.
        /// </summary>
        public RetInutCTe_v3_00.retInutCTe CTeInutilizacao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string

                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.CteInutilizacao, _cFgServico.VersaoCteInutilizacao);

                var envelopeSoap = "";
                //Na versão 2.00 (CTe) foi alterada a definição do namespace
                string NS = "";
                if (_cFgServico.VersaoCteInutilizacao == VersaoServico.ve200 || _cFgServico.VersaoCteInutilizacao == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao/cteInutilizacaoCT";
                else
                    NS = "";

                envelopeSoap = GeraSOAPServico(ServicoCTe.CteInutilizacao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);

                //Recuperar o número da inutilização para nomear o arquivo de solicitação de inutilizacao.
                var inutCTe = FuncoesXml.XmlToObjeto<InutCTe_v3_00.TInutCTe>(xml);

                // Here the request is saved before the endpoint is resolved. The order does not
                // change what is sent, because neither step reads the other's result.
                SalvarArquivoXml(inutCTe.infInut.Id + "-ped-inu.xml", xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // The reply is handled like the status service: the file and the typed object both
                // come from the contents of the result node.
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endInutilizacao, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                var nodeResultado = documento.LastChild.LastChild.LastChild;

                var resultadoCteInutilizacao = nodeResultado.InnerXml;
                SalvarArquivoXml(inutCTe.infInut.Id + "-inu.xml", resultadoCteInutilizacao);

                return FuncoesXml.XmlToObjeto<RetInutCTe_v3_00.retInutCTe>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region CTe - RecepcaoEvento

        /// <summary>
        /// Sends an event for a CT-e. Both files are named by the CT-e key in infEvento, so
        /// successive events for the same CT-e overwrite each other's -ped-eve.xml and -eve.xml
        /// files.
        /// </summary>
        public RetEventoCTe_v3_00.TRetEvento CTeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string
                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);

                var envelopeSoap = "";
                //Na versão 2.00 (CTe) foi alterada a definição do namespace
                string NS = "";
                // All three event methods share VersaoRecepcaoEvento and this namespace, whatever
                // the event kind.
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve200 || _cFgServico.VersaoRecepcaoEvento == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcaoEvento";
                else
                    NS = "";

                envelopeSoap = GeraSOAPServico(ServicoCTe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);

                // Parsed only for infEvento.chCTe; the envelope was already built from the raw
                // XML.
                var evento = FuncoesXml.XmlToObjeto<EventoCTe_v3_00.TEvento>(xml);

                SalvarArquivoXml(evento.infEvento.chCTe + "-ped-eve.xml", xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // Posts to the general event address, the same one used by
                // CTeRecepcaoEventoCartaCorrecao.
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endRecepcaoEvento, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                var nodeResultado = documento.LastChild.LastChild.LastChild;

                var resultadoCTeRecepcaoEvento = nodeResultado.InnerXml;
                SalvarArquivoXml(evento.infEvento.chCTe + "-eve.xml", resultadoCTeRecepcaoEvento);

                return FuncoesXml.XmlToObjeto<RetEventoCTe_v3_00.TRetEvento>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region CTe - RecepcaoEventoCancelamento
        /// <summary>
        /// Runs the same steps as CTeRecepcaoEvento, with the same version, namespace, operation
        /// name and file names, but posts to the endCancelamento address instead of
        /// endRecepcaoEvento.
        /// </summary>
        public RetEventoCTe_v3_00.TRetEvento CTeRecepcaoEventoCancelamento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            try
            {
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);

                var envelopeSoap = "";
                //Na versão 2.00 (CTe) foi alterada a definição do namespace
                string NS = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve200 || _cFgServico.VersaoRecepcaoEvento == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcaoEvento";
                else
                    NS = "";

                envelopeSoap = GeraSOAPServico(ServicoCTe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);

                var evento = FuncoesXml.XmlToObjeto<EventoCTe_v3_00.TEvento>(xml);

                SalvarArquivoXml(evento.infEvento.chCTe + "-ped-eve.xml", xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                // The only difference from CTeRecepcaoEvento is this cancellation address taken
                // from EnderecadorCTe.
                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endCancelamento, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                var nodeResultado = documento.LastChild.LastChild.LastChild;

                var resultadoCTeRecepcaoEvento = nodeResultado.InnerXml;
                SalvarArquivoXml(evento.infEvento.chCTe + "-eve.xml", resultadoCTeRecepcaoEvento);

                return FuncoesXml.XmlToObjeto<RetEventoCTe_v3_00.TRetEvento>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region CTe - RecepcaoEventoCartaCorrecao

        /// <summary>
        /// Matches CTeRecepcaoEvento step for step, including the endpoint and file names. A
        /// correction letter and any other event for the same CT-e therefore write the same
        /// -ped-eve.xml and -eve.xml files.
        /// </summary>
        public RetEventoCTe_v3_00.TRetEvento CTeRecepcaoEventoCartaCorrecao(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            try
            {
                //Envia a solicitação e recebe o retorno em string
                //Desmembrar o XML na versão da SEFAZ nesse objeto para gerar o XML no SOAP
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);

                var envelopeSoap = "";
                //Na versão 2.00 (CTe) foi alterada a definição do namespace
                string NS = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve200 || _cFgServico.VersaoRecepcaoEvento == VersaoServico.ve300)
                    NS = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcaoEvento";
                else
                    NS = "";

                envelopeSoap = GeraSOAPServico(ServicoCTe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);

                var evento = FuncoesXml.XmlToObjeto<EventoCTe_v3_00.TEvento>(xml);

                SalvarArquivoXml(evento.infEvento.chCTe + "-ped-eve.xml", xml);

                EnderecadorCTe.obterEnderecoWebService(_cFgServico.cUF, (byte)_cFgServico.tpAmb, _cFgServico.tpEmis);
                var sefazRequest = new SefazWebRequest();

                retorno = sefazRequest.RequestWebService(EnderecadorCTe.endRecepcaoEvento, envelopeSoap, NS, _certificado);

                //Tratar dados de retorno e disponibilizar em result...
                var documento = new XmlDocument();
                documento.LoadXml(retorno);

                // The result node is found by the same three-level last-child walk as in the other
                // services, so this method relies on the same reply layout.
                var nodeResultado = documento.LastChild.LastChild.LastChild;

                var resultadoCTeRecepcaoEvento = nodeResultado.InnerXml;
                SalvarArquivoXml(evento.infEvento.chCTe + "-eve.xml", resultadoCTeRecepcaoEvento);

                return FuncoesXml.XmlToObjeto<RetEventoCTe_v3_00.TRetEvento>(nodeResultado.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


    }
}
