using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SEFAZ.Servicos.Classes.Utils;
using consReciNFe_v3_10;
using ConsNFeDest_v1_01;
using ConsSitNFe_v3_10;
using DistDFeInt_v1_01;
using EnviNFe_v3_10;
using InutNFe_v3_10;
using RetConsNFeDest_v1_01;
using RetDistDFeInt_v1_01;
using RetConsCad_v3_10;
using RetConsReciNFe_v3_10;
using RetConsSitNFe_v3_10;
using RetEnvEvento_v1_00;
using RetEnviNFe_v3_10;
using RetInutNFe_v3_10;
using RetConsStatServ_v3_10;
using EnvEvento_v1_00;

namespace SEFAZ.Servicos.Sefaz
{
    /// <summary>
    /// Client for the web services. One instance holds one configuration and one certificate. Each
    /// service method builds the SOAP text, posts it with the certificate, saves the request and
    /// the reply when saving is on, and deserializes the reply's result.
    /// </summary>
    public class NFeServicos
    {
        private readonly X509Certificate2 _certificado;
        private readonly ConfiguracaoServico _cFgServico;
        private readonly string _path;

        public NFeServicos(ConfiguracaoServico cFgServico)
        {
            _cFgServico = cFgServico;
            // When Certificado.Arquivo is null or empty, the certificate is looked up in the store
            // by Serial. Otherwise it is loaded from that file. Senha is passed in both cases.
            // Certificado must not be null.
            _certificado = string.IsNullOrEmpty(_cFgServico.Certificado.Arquivo) ? 
                CertificadoDigital.ObterDoRepositorio(_cFgServico.Certificado.Serial, _cFgServico.Certificado.Senha) :
                CertificadoDigital.ObterDeArquivo(_cFgServico.Certificado.Arquivo, _cFgServico.Certificado.Senha);                
            // This is the folder of the executing assembly. It is the default folder for saved XML
            // when DiretorioSalvarXml is empty.
            _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Saves request or response XML under the given name. The folder is DiretorioSalvarXml, or
        /// the assembly folder when that is empty.
        /// </summary>
        private void SalvarArquivoXml(string nomeArquivo, string xmlString)
        {
            // When saving is off, this returns before any disk access. The callers still
            // deserialize the request to build the name.
            if (!_cFgServico.SalvarXmlServicos) return;

            // The backslash separator is added here, so DiretorioSalvarXml is expected without a
            // trailing one. A StreamWriter opened on a path creates the file or replaces an
            // existing one.
            using (var streamWriter = new StreamWriter(
                (string.IsNullOrEmpty(_cFgServico.DiretorioSalvarXml) ? _path : _cFgServico.DiretorioSalvarXml) + @"\" + nomeArquivo))
                // WriteLine leaves a line break after the XML.
                streamWriter.WriteLine(xmlString);
        }

        /// <summary>
        /// Request string for web request
        /// </summary>
        /// <param name="servico">Servico a ser executado</param>
        /// <param name="tipoRecepcaoEvento"></param>
        /// <param name="versaoServico"></param>
        /// <param name="xml">xml a ter o soap gerado</param>
        /// <returns>string contendo todo o soap request para o webservices da sefaz</returns>
        public string GeraSOAPServico(ServicoNFe servico, 
            TipoRecepcaoEvento tipoRecepcaoEvento,
            string versaoServico,
            string xml)
        {
            // A service value not handled by the switch leaves soapString unchanged, so the method
            // returns an empty string.
            var soapString = "";
            var soapOperation = "";

            switch (servico)
            {
                // NFeStatusServico
                case ServicoNFe.NfeStatusServico:
                    // Both branches give the same operation, so the configured version does not
                    // change it.
                    switch (_cFgServico.VersaoNfeStatusServico)
                    {
                        case VersaoServico.ve310:
                            soapOperation = "NfeStatusServico2";
                            break;
                        default:
                            soapOperation = "NfeStatusServico2";
                            break;
                    }
                    // The state is passed as its enum value written in decimal, and the
                    // environment as its enum value.
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
                // NFeRecepcao
                case ServicoNFe.NFeAutorizacao:
                    switch (_cFgServico.VersaoNFeAutorizacao)
                    {
                        // 3.10
                        default:
                            soapOperation = "NfeAutorizacao";
                            break;
                    }
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
                // NFeRetRecepcao
                case ServicoNFe.NFeRetAutorizacao:
                    switch (_cFgServico.VersaoNFeRetAutorizacao)
                    {
                        // 3.10
                        default:
                            soapOperation = "NfeRetAutorizacao";
                            break;
                    }
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
                // NFeConsultaProtocolo
                case ServicoNFe.NfeConsultaProtocolo:
                    switch (_cFgServico.VersaoNfeConsultaProtocolo)
                    {
                        case VersaoServico.ve310:
                            switch (_cFgServico.cUF)
                            {
                                // Under version 3.10, BA takes the operation name without the "2"
                                // suffix. Every other state, and every other version, uses
                                // "NfeConsulta2".
                                case Estado.BA:
                                    soapOperation = "NfeConsulta";
                                    break;
                                default:
                                    soapOperation = "NfeConsulta2"; 
                                    break;
                            }
                            break;
                        default:
                            soapOperation = "NfeConsulta2";
                            break;
                    }
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
                // NfeInutilizacao
                case ServicoNFe.NfeInutilizacao:
                    switch (_cFgServico.VersaoNfeInutilizacao)
                    {
                        // 3.10
                        default:
                            soapOperation = "NfeInutilizacao2";
                            break;
                    }
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
                // RecepcaoEvento
                case ServicoNFe.RecepcaoEvento:
                    // The event operation is fixed. Neither VersaoRecepcaoEvento nor the
                    // tipoRecepcaoEvento argument changes it, so all event methods produce the
                    // same operation.
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "RecepcaoEvento");
                    break;
                // ConsultaCadastro
                case ServicoNFe.NfeConsultaCadastro:
                    switch (_cFgServico.cUF)
                    {
                        // CE gets the lowercase "consultaCadastro2". All other states get
                        // "CadConsultaCadastro2" whatever VersaoNfeConsultaCadastro is set to.
                        case Estado.CE:
                            soapOperation = "consultaCadastro2";
                            break;
                        default:
                            switch (_cFgServico.VersaoNfeConsultaCadastro)
                            {
                                default:
                                    soapOperation = "CadConsultaCadastro2"; 
                                    break;
                            }
                            break;
                    }
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
                case ServicoNFe.NfeConsultaDest:
                    switch (_cFgServico.VersaoNfeConsultaDest)
                    {
                        default:
                            soapOperation = "NfeConsultaDest";
                            break;
                    }                    
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);      
                    break;
                case ServicoNFe.NFeDistribuicaoDFe:
                    switch (_cFgServico.VersaoNFeDistribuicaoDFe)
                    {
                        default:
                            soapOperation = "NFeDistribuicaoDFe";
                            break;
                    }
                    // Distribution and download build the envelope with SoapXmlMessageDistDFeInt
                    // instead of SoapXmlMessageNFe. Both use the operation name
                    // "NFeDistribuicaoDFe".
                    soapString = SoapMessage.SoapXmlMessageDistDFeInt(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
                case ServicoNFe.NfeDownloadNF:
                    switch (_cFgServico.VersaoNfeDownloadNF)
                    {
                        default:
                            soapOperation = "NFeDistribuicaoDFe";
                            break;
                    }
                    soapString = SoapMessage.SoapXmlMessageDistDFeInt(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, soapOperation);
                    break;
            }

            return soapString;
        }

        /// <summary>
        /// Queries whether the service is up. The files are named by timestamp, because the request
        /// carries no identifier.
        /// </summary>
        public TRetConsStatServ NFeStatusServico(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeStatusServico,
                    _cFgServico.VersaoNfeStatusServico);
                var soapString = "";
                var urlNamespace = "";

                // caso a versão seja 3.10, informar o namespace
                if (_cFgServico.VersaoNfeStatusServico == VersaoServico.ve310)
                {
                    // For any other version the namespace stays empty, and the empty string is
                    // still passed to the request.
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2/nfeStatusServicoNF2";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NfeStatusServico, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis,
                    _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // The name uses the local clock to the second. A request sent at 9 seconds past
                // 14:05 gets a name ending in "140509-ped-sta.xml", and a second call within that
                // second overwrites it.
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-ped-sta.xml", xml);
                // The endpoint is read from a static field of EnderecadorNFe after the
                // obterEnderecoWebService call above, whose return value is not used. That call
                // has to stay before this one in every service method.
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endStatusServico, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlConsStatServ = new XmlDocument();
                xmlConsStatServ.LoadXml(retorno);
                // The reply is read by position, not by element name. The document's last child,
                // then that node's last child, then that node's last child: for a SOAP reply these
                // are the envelope, the body and the operation's result element. InnerXml of the
                // result element is the return document. If the reply has fewer levels, a node
                // here is null and a NullReferenceException is thrown; the same navigation is
                // repeated in every service below.
                var nodeConsStatServ = xmlConsStatServ.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeConsStatServ.InnerXml;
                // The time is read again here, so the response file can carry a later second than
                // its request file.
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-sta.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetConsStatServ>(nodeConsStatServ.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a batch of documents for authorization. Both files are named by the batch's
        /// idLote.
        /// </summary>
        public TRetEnviNFe NFeAutorizacao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NFeAutorizacao,
                    _cFgServico.VersaoNFeAutorizacao);
                var soapString = "";
                var urlNamespace = "";

                // caso a versão seja 3.10, informar o namespace
                if (_cFgServico.VersaoNFeAutorizacao == VersaoServico.ve310)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeAutorizacao/nfeAutorizacaoLote";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NFeAutorizacao, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // Deserializing the request here supplies idLote for both file names. A request
                // that does not fit TEnviNFe throws before anything is sent.
                var envi = FuncoesXml.XmlToObjeto<TEnviNFe>(xml);
                SalvarArquivoXml(envi.idLote + "-env-lot.xml", xml);
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endAutorizacao, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlConsEnvi = new XmlDocument();
                xmlConsEnvi.LoadXml(retorno);
                var nodeConsEnvi = xmlConsEnvi.LastChild.LastChild.LastChild;
                // Unlike the other services, the saved "-rec.xml" holds OuterXml, so it keeps the
                // enclosing result element. The object below is still built from InnerXml.
                var xmlRetorno = nodeConsEnvi.OuterXml;
                SalvarArquivoXml(envi.idLote + "-rec.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetEnviNFe>(nodeConsEnvi.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the result of a batch sent earlier, by the receipt number in the request.
        /// </summary>
        public TRetConsReciNFe NFeRetAutorizacao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NFeRetAutorizacao,
                    _cFgServico.VersaoNFeRetAutorizacao);
                var soapString = "";
                var urlNamespace = "";

                // caso a versão seja 3.10, informar o namespace
                if (_cFgServico.VersaoNFeRetAutorizacao == VersaoServico.ve310)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao/nfeRetAutorizacaoLote";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NFeRetAutorizacao, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // nRec from the request names both files, so a second query for the same receipt
                // overwrites the earlier pair.
                var consRec = FuncoesXml.XmlToObjeto<TConsReciNFe>(xml);
                SalvarArquivoXml(consRec.nRec + "-ped-rec.xml", xml);
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endRetAutorizacao, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlConsReciNfe = new XmlDocument();
                xmlConsReciNfe.LoadXml(retorno);
                var nodeConsReciNfe = xmlConsReciNfe.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeConsReciNfe.InnerXml;
                SalvarArquivoXml(consRec.nRec + "-pro-rec.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetConsReciNFe>(nodeConsReciNfe.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up a document's protocol by its access key.
        /// </summary>
        public TRetConsSitNFe NFeConsultaProtocolo(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeConsultaProtocolo,
                    _cFgServico.VersaoNfeConsultaProtocolo);
                var soapString = "";
                var urlNamespace = "";

                // caso a versão seja 3.10, informar o namespace
                if (_cFgServico.VersaoNfeConsultaProtocolo == VersaoServico.ve310)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2/nfeConsultaNF2";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NfeConsultaProtocolo, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // chNFe names both files, so a repeated query for the same key overwrites the
                // earlier pair.
                var consSit = FuncoesXml.XmlToObjeto<TConsSitNFe>(xml);
                SalvarArquivoXml(consSit.chNFe + "-ped-sit.xml", xml);
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endConsulta, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlConsEnvi = new XmlDocument();
                xmlConsEnvi.LoadXml(retorno);
                var nodeConsEnvi = xmlConsEnvi.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeConsEnvi.InnerXml;
                SalvarArquivoXml(consSit.chNFe + "-sit.xml", xmlRetorno);
                
                return FuncoesXml.XmlToObjeto<TRetConsSitNFe>(nodeConsEnvi.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Voids a range of numbers. The request's Id names both files.
        /// </summary>
        public TRetInutNFe NFeInutilizacao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeInutilizacao,
                    _cFgServico.VersaoNfeInutilizacao);
                var soapString = "";
                var urlNamespace = "";

                // caso a versão seja 3.10, informar o namespace
                if (_cFgServico.VersaoNfeInutilizacao == VersaoServico.ve310)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao2/nfeInutilizacaoNF2";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NfeInutilizacao, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);
                // Here the request is parsed right after the SOAP text is built and before the
                // address lookup, so a request that does not fit TInutNFe never reaches the lookup
                // or the send. infInut.Id names both files.
                var inut = FuncoesXml.XmlToObjeto<TInutNFe>(xml);
                SalvarArquivoXml(inut.infInut.Id + "-ped-inu.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endInutilizacao, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlConsEnvi = new XmlDocument();
                xmlConsEnvi.LoadXml(retorno);
                var nodeConsEnvi = xmlConsEnvi.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeConsEnvi.InnerXml;
                SalvarArquivoXml(inut.infInut.Id + "-inu.xml", xmlRetorno);
                
                return FuncoesXml.XmlToObjeto<TRetInutNFe>(nodeConsEnvi.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends an event through the recipient-side address.
        /// </summary>
        public TRetEnvEvento MDeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            var urlNamespace = "";

            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.RecepcaoEvento,
                    _cFgServico.VersaoRecepcaoEvento);
                var soapString = "";
                
                // caso a versão seja 1.00, informar o namespace
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve100)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/RecepcaoEvento/nfeRecepcaoEvento";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico,
                    xml);

                var envEvento = FuncoesXml.XmlToObjeto<TEnvEvento>(xml);
                // All event methods use the names "-ped-eve.xml" and "-eve.xml" keyed only by
                // idLote. Events of any kind sent with the same lot id overwrite each other's
                // files.
                SalvarArquivoXml(envEvento.idLote + "-ped-eve.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // Recipient-side events go through RequestWebService2 and the endRecepcaoEventoMDe
                // address. NFeRecepcaoEvento sends the same kind of SOAP message through
                // RequestWebService to endRecepcaoEvento.
                retorno = requestWebService.RequestWebService2(
                    EnderecadorNFe.endRecepcaoEventoMDe, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlRetEnvEvento = new XmlDocument();
                xmlRetEnvEvento.LoadXml(retorno);
                var nodeRetEnvEvento = xmlRetEnvEvento.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetEnvEvento.InnerXml;
                SalvarArquivoXml(envEvento.idLote + "-eve.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetEnvEvento>(nodeRetEnvEvento.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends an event to the general event address.
        /// </summary>
        public TRetEnvEvento NFeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            var urlNamespace = "";

            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.RecepcaoEvento,
                    _cFgServico.VersaoRecepcaoEvento);
                var soapString = "";

                // caso a versão seja 1.00, informar o namespace
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve100)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/RecepcaoEvento/nfeRecepcaoEvento";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico,
                    xml);

                var envEvento = FuncoesXml.XmlToObjeto<TEnvEvento>(xml);
                SalvarArquivoXml(envEvento.idLote + "-ped-eve.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endRecepcaoEvento, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlRetEnvEvento = new XmlDocument();
                xmlRetEnvEvento.LoadXml(retorno);
                var nodeRetEnvEvento = xmlRetEnvEvento.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetEnvEvento.InnerXml;
                SalvarArquivoXml(envEvento.idLote + "-eve.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetEnvEvento>(nodeRetEnvEvento.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a cancellation event.
        /// </summary>
        public TRetEnvEvento NFeRecepcaoEventoCancelamento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            var urlNamespace = "";

            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.RecepcaoEvento,
                    _cFgServico.VersaoRecepcaoEvento);
                var soapString = "";

                // caso a versão seja 1.00, informar o namespace
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve100)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/RecepcaoEvento/nfeRecepcaoEvento";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico,
                    xml);
                var envEvento = FuncoesXml.XmlToObjeto<TEnvEvento>(xml);
                SalvarArquivoXml(envEvento.idLote + "-ped-eve.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // This differs from the other event methods only in posting to endCancelamento.
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endCancelamento, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );                
                var xmlRetEnvEvento = new XmlDocument();
                xmlRetEnvEvento.LoadXml(retorno);
                var nodeRetEnvEvento = xmlRetEnvEvento.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetEnvEvento.InnerXml;
                SalvarArquivoXml(envEvento.idLote + "-eve.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetEnvEvento>(nodeRetEnvEvento.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a correction letter event.
        /// </summary>
        public TRetEnvEvento NFeRecepcaoEventoCartaCorrecao(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            var urlNamespace = "";

            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.RecepcaoEvento,
                    _cFgServico.VersaoRecepcaoEvento);
                var soapString = "";

                // caso a versão seja 1.00, informar o namespace
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve100)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/RecepcaoEvento/nfeRecepcaoEvento";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico,
                    xml);
                var envEvento = FuncoesXml.XmlToObjeto<TEnvEvento>(xml);
                SalvarArquivoXml(envEvento.idLote + "-ped-eve.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // The correction letter posts to the general event address, the same one
                // NFeRecepcaoEvento uses.
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endRecepcaoEvento,
                    soapString,
                    urlNamespace,
                    _certificado // certificado digital a ser utilizado na conexão
                    );                
                var xmlRetEnvEvento = new XmlDocument();
                xmlRetEnvEvento.LoadXml(retorno);
                var nodeRetEnvEvento = xmlRetEnvEvento.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetEnvEvento.InnerXml;
                SalvarArquivoXml(envEvento.idLote + "-eve.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetEnvEvento>(nodeRetEnvEvento.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends an EPEC event.
        /// </summary>
        public TRetEnvEvento NFeRecepcaoEventoEpec(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            var retorno = string.Empty;
            var urlNamespace = "";

            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.RecepcaoEvento,
                    _cFgServico.VersaoRecepcaoEvento);
                var soapString = "";

                // caso a versão seja 1.00, informar o namespace
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.ve100)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/RecepcaoEvento/nfeRecepcaoEvento";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico,
                    xml);
                var envEvento = FuncoesXml.XmlToObjeto<TEnvEvento>(xml);
                SalvarArquivoXml(envEvento.idLote + "-ped-eve.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // EPEC also posts to the general event address, the same one NFeRecepcaoEvento
                // uses.
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endRecepcaoEvento, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );                
                var xmlRetEnvEvento = new XmlDocument();
                xmlRetEnvEvento.LoadXml(retorno);
                var nodeRetEnvEvento = xmlRetEnvEvento.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetEnvEvento.InnerXml;
                SalvarArquivoXml(envEvento.idLote + "-eve.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<TRetEnvEvento>(nodeRetEnvEvento.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Queries a taxpayer's registration.
        /// </summary>
        public TRetConsCad NFeConsultaCadastro(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeConsultaCadastro,
                    _cFgServico.VersaoNfeConsultaCadastro);
                var soapString = "";
                var urlNamespace = "";

                // The namespace is set regardless of VersaoNfeConsultaCadastro, unlike the other
                // services, where it depends on the version.
                urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2/consultaCadastro2";

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NfeConsultaCadastro, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);

                // No identifier is read from this request, so the files are named by local time to
                // the second. Two queries in the same second overwrite each other's files.
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-ped-cad.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endConsultaCadastro, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlCad = new XmlDocument();
                xmlCad.LoadXml(retorno);
                var nodeCad = xmlCad.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeCad.InnerXml;
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-cad.xml", xmlRetorno);
                
                return FuncoesXml.XmlToObjeto<TRetConsCad>(nodeCad.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Downloads documents through the distribution operation.
        /// </summary>
        public retDistDFeInt NFeDownloadNf(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeDownloadNF,
                    _cFgServico.VersaoNfeDownloadNF);
                var soapString = "";
                var urlNamespace = "";

                // For any version other than 1.00 the namespace stays empty.
                if (_cFgServico.VersaoNfeDownloadNF == VersaoServico.ve100)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe";
                }

                soapString = GeraSOAPServico(ServicoNFe.NfeDownloadNF, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);
                // distDFeInt.Item goes into the file name as its text form. Download and
                // distribution use different suffixes, so their files do not overwrite each other,
                // but repeated calls with the same Item do.
                var distDFeInt = FuncoesXml.XmlToObjeto<DistDFeInt_v1_01.distDFeInt>(xml);
                SalvarArquivoXml(distDFeInt.Item + "-ped-down.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                // Download goes through RequestWebService2, like distribution and recipient
                // events.
                retorno = requestWebService.RequestWebService2(
                    EnderecadorNFe.endDownloadNF, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlRetDistDFeInt = new XmlDocument();
                xmlRetDistDFeInt.LoadXml(retorno);
                // The download reply has one more level than the other services, so a fourth
                // LastChild is needed to reach the node whose content is the retDistDFeInt
                // document. Both the saved file and the parsed object use that node.
                var nodeRetDistDFeInt = xmlRetDistDFeInt.LastChild.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetDistDFeInt.InnerXml;
                SalvarArquivoXml(distDFeInt.Item + "-down.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<retDistDFeInt>(nodeRetDistDFeInt.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Queries documents issued to the CNPJ in the request.
        /// </summary>
        public TRetConsNFeDest NFeConsNFeDest(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeConsultaDest,
                    _cFgServico.VersaoNfeConsultaDest);
                var soapString = "";
                var urlNamespace = "";

                // caso a versão seja 1.01, informar o namespace
                if (_cFgServico.VersaoNfeConsultaDest == VersaoServico.ve101)
                {
                    // For any version other than 1.01 the namespace stays empty.
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsultaDest/nfeConsultaNFDest";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NfeConsultaDest, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);
                var consNFeDest = FuncoesXml.XmlToObjeto<TConsNFeDest>(xml);
                // The CNPJ in the request names both files, so repeated queries for the same CNPJ
                // overwrite the earlier pair.
                SalvarArquivoXml(consNFeDest.CNPJ + "-ped-consNFeDest.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endConsNFeDest, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlRetDistDFeInt = new XmlDocument();
                xmlRetDistDFeInt.LoadXml(retorno);
                var nodeRetDistDFeInt = xmlRetDistDFeInt.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetDistDFeInt.InnerXml;
                SalvarArquivoXml(consNFeDest.CNPJ + "-retConsNFeDest.xml", xmlRetorno);                

                return FuncoesXml.XmlToObjeto<TRetConsNFeDest>(nodeRetDistDFeInt.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Queries documents of interest through the distribution service.
        /// </summary>
        public retDistDFeInt NFeDistribuicaoDFe(string xml)
        {
            var retorno = string.Empty;
            try
            {
                // obter a versão do serviço - (for a versão desejada)
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NFeDistribuicaoDFe,
                    _cFgServico.VersaoNFeDistribuicaoDFe);
                var soapString = "";
                var urlNamespace = "";

                // For any version other than 1.00 the namespace stays empty.
                if (_cFgServico.VersaoNFeDistribuicaoDFe == VersaoServico.ve100)
                {
                    urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe/nfeDistDFeInteresse";
                }

                // gerar a mensagem a ser enviada para o serviço
                soapString = GeraSOAPServico(ServicoNFe.NFeDistribuicaoDFe, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);
                var distDFeInt = FuncoesXml.XmlToObjeto<DistDFeInt_v1_01.distDFeInt>(xml);
                SalvarArquivoXml(distDFeInt.Item + "-ped-distDFe.xml", xml);

                // obter a URL para o webservice do serviço
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, _cFgServico.VersaoNfeStatusServico);

                // session (request) usado para comunicação
                //Fazer a requisição para o webService do sefaz
                var requestWebService = new SefazWebRequest();
                retorno = requestWebService.RequestWebService2(
                    EnderecadorNFe.endDistribuicaoNFe, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlRetDistDFeInt = new XmlDocument();
                xmlRetDistDFeInt.LoadXml(retorno);
                var nodeRetDistDFeInt = xmlRetDistDFeInt.LastChild.LastChild.LastChild;
                // This reaches the same depth as the download reply. The node found above wraps
                // one more element, and both the saved file and the parsed object use that inner
                // element's content.
                var xmlRetorno = nodeRetDistDFeInt.LastChild.InnerXml;
                SalvarArquivoXml(distDFeInt.Item + "-retDistDFe.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<retDistDFeInt>(nodeRetDistDFeInt.LastChild.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
