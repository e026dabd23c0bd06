/*
 * Sends MDFe requests to the SEFAZ SOAP web services, signed with a client certificate, and turns
 * each reply into a typed object. MDFeServicos loads the certificate once in its constructor. Each
 * public service method takes the same path: it builds an envelope through GeraSOAPServico and
 * fills the endpoint properties with EnderecadorMDFe.obterEnderecoWebService. It then posts with
 * SefazWebRequest, optionally saves the request and reply through SalvarArquivoXml, and
 * deserializes the payload taken from the reply. The endpoint properties are static, so all
 * instances share them, and every service call rewrites them from webserviceMDF.xml just before
 * reading its own address.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using RetConsReciMDFe_v1_00;
using ConsReciMDFe_v1_00;
using CosMDFeNaoEnc_v1_00;
using RetCosMDFeNaoEnc_v1_00;
using ConSitMDFe_v1_00;
using EnviMDFe_v1_00;
using EventoMDFe_v1_00;
using RetEnviMDFe_v1_00;
using RetEventoMDFe_v1_00;
using RetConsSitMDFe_v1_00;
using SEFAZ.Servicos.Classes.Utils;
namespace SEFAZ.Servicos.Sefaz
{
    public class MDFeServicos
    {
        /// <summary>
        /// Client certificate loaded once by the constructor and passed to every RequestWebService
        /// call made by this instance.
        /// </summary>
        private readonly X509Certificate2 _certificado;
        private readonly ConfiguracaoServicoMDFe _cFgServico;
        /// <summary>
        /// Directory of the executing assembly; SalvarArquivoXml writes there when no save
        /// directory is configured.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Construtor do completo das configurações dos serviços [Alterar Certificado Digital]
        /// </summary>
        /// <param name="cFgServico">Configurações de serviço</param>
        public MDFeServicos(ConfiguracaoServicoMDFe cFgServico)
        {
            _cFgServico = cFgServico;
            // A null or empty Certificado.Arquivo selects the certificate store, looked up by
            // Serial; otherwise the file at Arquivo is opened. Both paths use Senha.
            _certificado = string.IsNullOrEmpty(_cFgServico.Certificado.Arquivo) ? CertificadoDigital.ObterDoRepositorio(_cFgServico.Certificado.Serial, _cFgServico.Certificado.Senha) : CertificadoDigital.ObterDeArquivo(_cFgServico.Certificado.Arquivo, _cFgServico.Certificado.Senha);
            _path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Does nothing unless SalvarXmlServicos is set. Otherwise it joins the target directory
        /// and file name with a backslash, and StreamWriter overwrites any existing file of that
        /// name. Two calls that build the same name, such as two timestamped saves in the same
        /// second, keep only the last content.
        /// </summary>
        private void SalvarArquivoXml(string nomeArquivo, string xmlString)
        {
            if (!_cFgServico.SalvarXmlServicos) return;

            using (var sw = new StreamWriter((string.IsNullOrEmpty(_cFgServico.DiretorioSalvarXml) ? _path : _cFgServico.DiretorioSalvarXml) + "\\" + nomeArquivo))
                sw.WriteLine(xmlString);
        }

        /// <summary>
        /// Maps the service enum to a SOAP operation name and hands SoapMessage.SoapXmlMessageMDFe
        /// the state code, the environment number, the caller's version text and the payload. Any
        /// enum value not listed returns an empty string instead of an envelope.
        /// </summary>
        public string GeraSOAPServico(ServicoMDFe servico, TipoRecepcaoEvento tipoRecepcaoEvento, string versaoServico, string xml)
        {
            // The Estado enum's underlying integer, sent below as decimal text.
            int cUF = (int)_cFgServico.cUF;
            switch (servico)
            {
                case ServicoMDFe.MdfeStatusServico:
                    VersaoServico versao = _cFgServico.VersaoMDFeStatusServico;
                    return SoapMessage.SoapXmlMessageMDFe(cUF.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "MDFeStatusServico");

                case ServicoMDFe.MdfeRecepcao:
                    versao = _cFgServico.VersaoMDFeRecepcao;
                    return SoapMessage.SoapXmlMessageMDFe(cUF.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "MDFeRecepcao");

                case ServicoMDFe.MdfeRetRecepcao:
                    versao = _cFgServico.VersaoMDFeRetRecepcao;
                    return SoapMessage.SoapXmlMessageMDFe(cUF.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "MDFeRetRecepcao");

                case ServicoMDFe.MdfeConsultaProtocolo:
                    versao = _cFgServico.VersaoMDFeConsultaProtocolo;
                    // The operation name here is "MDFeConsulta", not the enum member's name, so it
                    // must match what the endpoint expects.
                    return SoapMessage.SoapXmlMessageMDFe(cUF.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "MDFeConsulta");

                case ServicoMDFe.RecepcaoEvento:
                    return SoapMessage.SoapXmlMessageMDFe(cUF.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "MDFeRecepcaoEvento");

                case ServicoMDFe.MdfeConsultaNaoEncerrados:
                    versao = _cFgServico.VersaoMDFeConsultaNaoEncerrados;
                    // Operation name is shortened to "MDFeConsNaoEnc"; keep it in step with the
                    // endpoint key "ConsNaoEnc" used by EnderecadorMDFe.
                    return SoapMessage.SoapXmlMessageMDFe(cUF.ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "MDFeConsNaoEnc");

                default:
                    return "";
            }
        }
        /// <summary>
        /// Queries service status. The request is saved under a timestamp name because a status
        /// request carries no key; the reply's inner XML is saved and returned as TRetConsStatServ.
        /// </summary>
        public RetConsStatServMDFe_v1_00.TRetConsStatServ MDFeStatusServico(string xml)
        {
            string Soap = string.Empty;
            try
            {
                // The configured version becomes the text placed inside the envelope by
                // GeraSOAPServico.
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeStatusServico, _cFgServico.VersaoMDFeStatusServico);
                string enveloperUrl = "";
                // Only Versao100 gets a SOAP action namespace; any other version sends an empty
                // one.
                if (_cFgServico.VersaoMDFeStatusServico == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico/mdfeStatusServicoMDF";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.MdfeStatusServico, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
                // Must run before endStatusServico is read, because it fills that static property
                // from the address file for the configured state and environment.
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-ped-sta.xml", xml);
                Soap = req.RequestWebService(EnderecadorMDFe.endStatusServico, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                // Takes the document's last child (the envelope element, which follows any XML
                // declaration), then its last child, then that node's last child, which holds the
                // result. A reply with fewer levels makes one of these null and the InnerXml read
                // throws NullReferenceException.
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-sta.xml", retorno);
                return FuncoesXml.XmlToObjeto<RetConsStatServMDFe_v1_00.TRetConsStatServ>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                // Any failure is passed to the caller: network errors, malformed replies, a
                // missing address file, or input that does not deserialize. throw ex restarts the
                // stack trace at this line.
                throw ex;
            }
        }
        /// <summary>
        /// Sends a batch (lote) of MDFe. The input must deserialize as TEnviMDFe because its idLote
        /// names both saved files, so bad input throws before anything is sent.
        /// </summary>
        public RetEnviMDFe_v1_00.TRetEnviMDFe MDFeRecepcao(string xml)
        {
            string Soap = string.Empty;
            try
            {
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeRecepcao, _cFgServico.VersaoMDFeRecepcao);
                string enveloperUrl = "";
                if (_cFgServico.VersaoMDFeRecepcao == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcao/mdfeRecepcaoLote";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.MdfeRecepcao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                var MDFe = FuncoesXml.XmlToObjeto<TEnviMDFe>(xml);
                SalvarArquivoXml(MDFe.idLote + "-env-lot.xml", xml);
                Soap = req.RequestWebService(EnderecadorMDFe.endRecepcao, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                // Saves OuterXml, the result element itself, unlike the other methods, which save
                // only its content. The returned object is still built from InnerXml.
                string retorno = xmlNode.OuterXml;
                SalvarArquivoXml(MDFe.idLote + "-rec.xml", retorno);
                return FuncoesXml.XmlToObjeto<TRetEnviMDFe>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Queries the processing result of a receipt. nRec from the TConsReciMDFe request names
        /// the saved "-ped-rec" and "-pro-rec" files, so a repeated query for one receipt
        /// overwrites them.
        /// </summary>
        public TRetConsReciMDFe MDFeRetRecepcao(string xml)
        {
            string Soap = string.Empty;
            try
            {
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeRetRecepcao, _cFgServico.VersaoMDFeRetRecepcao);
                string enveloperUrl = "";
                if (_cFgServico.VersaoMDFeRetRecepcao == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRetRecepcao/mdfeRetRecepcao";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.MdfeRetRecepcao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                var consReciMDFe = FuncoesXml.XmlToObjeto<TConsReciMDFe>(xml);
                SalvarArquivoXml(consReciMDFe.nRec + "-ped-rec.xml", xml);
                Soap = req.RequestWebService(EnderecadorMDFe.endRetRecepcao, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(consReciMDFe.nRec + "-pro-rec.xml", retorno);
                return FuncoesXml.XmlToObjeto<TRetConsReciMDFe>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Queries an MDFe's situation by access key. chMDFe from the TConsSitMDFe request names
        /// the saved files, so repeated queries of one key overwrite the previous pair.
        /// </summary>
        public TRetConsSitMDFe MDFeConsultaProtocolo(string xml)
        {
            string Soap = string.Empty;
            try
            {
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeConsultaProtocolo, _cFgServico.VersaoMDFeConsultaProtocolo);
                string enveloperUrl = "";
                if (_cFgServico.VersaoMDFeConsultaProtocolo == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeConsulta/mdfeConsultaMDF";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.MdfeConsultaProtocolo, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                var consSitMDFe = FuncoesXml.XmlToObjeto<TConsSitMDFe>(xml);
                SalvarArquivoXml(consSitMDFe.chMDFe + "-ped-sit.xml", xml);
                Soap = req.RequestWebService(EnderecadorMDFe.endConsulta, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(consSitMDFe.chMDFe + "-sit.xml", retorno);
                return FuncoesXml.XmlToObjeto<TRetConsSitMDFe>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists MDFe not yet closed (nao encerrados) for an issuer. The CNPJ read from the request
        /// names the saved files.
        /// </summary>
        public TRetConsMDFeNaoEnc MDFeConsultaNaoEncerrados(string xml)
        {
            string Soap = string.Empty;
            try
            {
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeConsultaNaoEncerrados, _cFgServico.VersaoMDFeConsultaNaoEncerrados);
                string enveloperUrl = "";
                if (_cFgServico.VersaoMDFeConsultaNaoEncerrados == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeConsNaoEnc/mdfeConsNaoEnc";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.MdfeConsultaNaoEncerrados, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                // Deserializes the input only to obtain the CNPJ used in the file names; the
                // envelope is built from the raw xml string.
                var consMDFeNaoEnc = FuncoesXml.XmlToObjeto<TConsMDFeNaoEnc>(xml);
                SalvarArquivoXml(consMDFeNaoEnc.CNPJ + "-ped-nao-enc.xml", xml);
                Soap = req.RequestWebService(EnderecadorMDFe.endConsNaoEnc, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(consMDFeNaoEnc.CNPJ + "-nao-enc.xml", retorno);
                return FuncoesXml.XmlToObjeto<TRetConsMDFeNaoEnc>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a generic event. tipoRecepcaoEvento is passed on to GeraSOAPServico. The request
        /// is parsed as EventoMDFe_v1_00.TEvento to read infEvento.chMDFe, and the reply becomes
        /// EventoMDFe's sibling type RetEventoMDFe_v1_00.TRetEvento.
        /// </summary>
        public RetEventoMDFe_v1_00.TRetEvento MDFeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            string Soap = string.Empty;
            try
            {
                // Version text comes from the ServicoCTe.RecepcaoEvento overload together with
                // VersaoRecepcaoEvento, which is shared by all event methods.
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);
                string enveloperUrl = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
                var eventoMDFe = FuncoesXml.XmlToObjeto<EventoMDFe_v1_00.TEvento>(xml);
                // Every event method saves under chMDFe plus "-ped-eve.xml" and "-eve.xml", so
                // successive events on the same MDFe overwrite each other's saved files.
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-ped-eve.xml", xml);
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                Soap = req.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-eve.xml", retorno);
                return FuncoesXml.XmlToObjeto<RetEventoMDFe_v1_00.TRetEvento>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Cancellation event. The flow is the same as MDFeRecepcaoEvento, but both the request and
        /// the reply are bound to the TEvento and TRetEvento types in RetConsSitMDFe_v1_00, so the
        /// input must fit that class shape.
        /// </summary>
        public RetConsSitMDFe_v1_00.TRetEvento MDFeRecepcaoEventoCancelamento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            string Soap = string.Empty;
            try
            {
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);
                string enveloperUrl = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
                var eventoMDFe = FuncoesXml.XmlToObjeto<RetConsSitMDFe_v1_00.TEvento>(xml);
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-ped-eve.xml", xml);
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                Soap = req.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-eve.xml", retorno);
                return FuncoesXml.XmlToObjeto<RetConsSitMDFe_v1_00.TRetEvento>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Closing (encerramento) event. The flow and types are the same as
        /// MDFeRecepcaoEventoCancelamento; only the caller's xml and tipoRecepcaoEvento differ.
        /// </summary>
        public RetConsSitMDFe_v1_00.TRetEvento MDFeRecepcaoEventoEncerramento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            string Soap = string.Empty;
            try
            {
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);
                string enveloperUrl = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
                var eventoMDFe = FuncoesXml.XmlToObjeto<RetConsSitMDFe_v1_00.TEvento>(xml);
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-ped-eve.xml", xml);

                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                Soap = req.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-eve.xml", retorno);
                return FuncoesXml.XmlToObjeto<RetConsSitMDFe_v1_00.TRetEvento>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Driver inclusion event. The flow and types are the same as the cancellation and closing
        /// methods, using the same event endpoint and the same chMDFe-based file names.
        /// </summary>
        public RetConsSitMDFe_v1_00.TRetEvento MDFeRecepcaoEventoIncCondutor(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            string Soap = string.Empty;
            try
            {
                string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, _cFgServico.VersaoRecepcaoEvento);
                string enveloperUrl = "";
                if (_cFgServico.VersaoRecepcaoEvento == VersaoServico.Versao100)
                {
                    enveloperUrl = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
                }
                var envelope = GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
                var eventoMDFe = FuncoesXml.XmlToObjeto<RetConsSitMDFe_v1_00.TEvento>(xml);
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-ped-eve.xml", xml);
                EnderecadorMDFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb);
                SefazWebRequest req = new SefazWebRequest();
                Soap = req.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, envelope, enveloperUrl, _certificado);
                XmlDocument xmlSoap = new XmlDocument();
                xmlSoap.LoadXml(Soap);
                XmlNode xmlNode = xmlSoap.LastChild.LastChild.LastChild;
                string retorno = xmlNode.InnerXml;
                SalvarArquivoXml(eventoMDFe.infEvento.chMDFe + "-eve.xml", retorno);
                return FuncoesXml.XmlToObjeto<RetConsSitMDFe_v1_00.TRetEvento>(xmlNode.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    /// <summary>
    /// Static holder for endpoint addresses, shared by every MDFeServicos instance. Each property
    /// keeps whatever the most recent obterEnderecoWebService call loaded.
    /// </summary>
    public class EnderecadorMDFe
    {
        public static string endRecepcao { get; set; }
        public static string endConsulta { get; set; }
        public static string endCancelamento { get; set; }
        public static string endRecepcaoEvento { get; set; }
        public static string endRetRecepcao { get; set; }
        public static string endStatusServico { get; set; }
        public static string endConsNaoEnc { get; set; }
        /// <summary>
        /// Converts the state to its two-letter tag and the environment to a folder name. It reads
        /// webserviceMDF.xml from the application base directory and copies seven addresses from
        /// the first element named after the state. Example: SP with ambiente 1 reads the first SP
        /// element, its Producao child, and that child's StatusServico text into endStatusServico.
        /// </summary>
        public static void obterEnderecoWebService(Estado codUF, int ambiente)
        {
            string UF = "";
            switch (codUF)
            {
                case Estado.AC:
                    UF = "AC";
                    break;
                case Estado.AL:
                    UF = "AL";
                    break;
                case Estado.AP:
                    UF = "AP";
                    break;
                case Estado.AM:
                    UF = "AM";
                    break;
                case Estado.BA:
                    UF = "BA";
                    break;
                case Estado.CE:
                    UF = "CE";
                    break;
                case Estado.DF:
                    UF = "DF";
                    break;
                case Estado.ES:
                    UF = "ES";
                    break;
                case Estado.GO:
                    UF = "GO";
                    break;
                case Estado.MA:
                    UF = "MA";
                    break;
                case Estado.MG:
                    UF = "MG";
                    break;
                case Estado.MS:
                    UF = "MS";
                    break;
                case Estado.MT:
                    UF = "MT";
                    break;
                case Estado.PA:
                    UF = "PA";
                    break;
                case Estado.PB:
                    UF = "PB";
                    break;
                case Estado.PE:
                    UF = "PE";
                    break;
                case Estado.PI:
                    UF = "PI";
                    break;
                case Estado.PR:
                    UF = "PR";
                    break;
                case Estado.RJ:
                    UF = "RJ";
                    break;
                case Estado.RN:
                    UF = "RN";
                    break;
                case Estado.RO:
                    UF = "RO";
                    break;
                case Estado.RR:
                    UF = "RR";
                    break;
                case Estado.RS:
                    UF = "RS";
                    break;
                case Estado.SC:
                    UF = "SC";
                    break;
                case Estado.SE:
                    UF = "SE";
                    break;
                case Estado.SP:
                    UF = "SP";
                    break;
                case Estado.TO:
                    UF = "TO";
                    break;
            }

            // CARREGAR ARQUIVO DE ENDEREÇOS PERSONALIZADO 
            string ambientePath = "";
            // Only 1 selects Producao; every other value, including 2, falls to Homologacao.
            if (ambiente == 1)
            {
                ambientePath = "Producao";
            }
            else
            {
                ambientePath = "Homologacao";
            }
            // BaseDirectory is joined to the file name with no separator, which relies on the base
            // path already ending in one.
            string path = AppDomain.CurrentDomain.BaseDirectory.ToString();
            XmlDocument xmlCTe = new XmlDocument();

            if (!File.Exists(path + "webserviceMDF.xml"))
            {
                throw new Exception("Arquivo com endereço do WebService não foi encontrado, verifique a existência do arquivo webserviceMDF.xml na pasta do sistema");
            }
            // The file is read again on every call, so edits to it take effect on the next service
            // request without a restart.
            xmlCTe.Load(path + "webserviceMDF.xml");
            XmlNodeList nodeCol;
            // GetElementsByTagName finds elements with this name at any depth in the file; only
            // the first match is used below.
            nodeCol = xmlCTe.GetElementsByTagName(UF);
            if (nodeCol.Count == 0)
            {
                throw new Exception("Estado informado não está com os endereços de WebService cadastrado.");
            }

            // Each indexer returns the first child element with that name, or null. A missing
            // environment node or any missing one of the seven address nodes throws
            // NullReferenceException, even if the calling service needs only one address.
            endRecepcao = nodeCol.Item(0)[ambientePath]["Recepcao"].InnerText;
            endConsulta = nodeCol.Item(0)[ambientePath]["ConsultaProtocolo"].InnerText;
            endRecepcaoEvento = nodeCol.Item(0)[ambientePath]["RecepcaoEvento"].InnerText;
            endCancelamento = nodeCol.Item(0)[ambientePath]["Cancelamento"].InnerText;
            endRetRecepcao = nodeCol.Item(0)[ambientePath]["RetRecepcao"].InnerText;
            endStatusServico = nodeCol.Item(0)[ambientePath]["StatusServico"].InnerText;
            endConsNaoEnc = nodeCol.Item(0)[ambientePath]["ConsNaoEnc"].InnerText;
        }
    }


}
