/*
 * Sends MDF-e requests to the SEFAZ SOAP web services with a client certificate and turns each
 * reply into a typed result object. The constructors load the certificate and a base directory
 * once, and each public service method then runs the same sequence. It takes a version string from
 * the configuration, picks a SOAP namespace by that version, and builds the envelope through
 * GeraSOAPServico. It then resolves endpoints with EnderecadorMDFe, optionally saves the request,
 * and posts through SefazWebRequest. Finally it digs the result element out of the SOAP reply,
 * optionally saves it and deserializes it. Configuration, certificate and path are the only state
 * shared between calls.
 */
using DFe.Utils.AssinaturaA3;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SEFAZ.Servicos.Classes.Utils;

namespace SEFAZ.Servicos.Sefaz
{
	public class MDFeServicos_v3_00
	{
		/// <summary>
		/// Client certificate passed to every RequestWebService call; it is loaded once in the
		/// constructor and reused for all requests from this instance.
		/// </summary>
		private readonly X509Certificate2 _certificado;

		/// <summary>
		/// Configuration read by every method for state code, environment, per-service versions and
		/// the XML-saving options.
		/// </summary>
		private readonly ConfiguracaoServicoMDFe _cFgServico;

		/// <summary>
		/// Fallback directory for saved XML files, used when DiretorioSalvarXml is empty.
		/// </summary>
		private readonly string _path;

		/// <summary>
		/// Loads the certificate from a file or from the certificate store, depending on the
		/// configuration.
		/// </summary>
		public MDFeServicos_v3_00(ConfiguracaoServicoMDFe cFgServico)
		{
			this._cFgServico = cFgServico;
			// A non-empty Arquivo selects the file loader with Senha; otherwise the store is
			// searched by Serial, also with Senha.
			this._certificado = (string.IsNullOrEmpty(this._cFgServico.Certificado.Arquivo) ? CertificadoDigital.ObterDoRepositorio(this._cFgServico.Certificado.Serial, this._cFgServico.Certificado.Senha) : CertificadoDigital.ObterDeArquivo(this._cFgServico.Certificado.Arquivo, this._cFgServico.Certificado.Senha));
			this._path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Loads the certificate through CertificadoDigitalA3 from the whole Certificado setting;
		/// IsA3 is not read, so calling this overload is what selects the A3 path.
		/// </summary>
		public MDFeServicos_v3_00(ConfiguracaoServicoMDFe cFgServico, bool IsA3)
		{
			this._cFgServico = cFgServico;
			this._certificado = CertificadoDigitalA3.ObterCertificado(cFgServico.Certificado);
			this._path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Writes one XML string to disk only when SalvarXmlServicos is on; when it is off, the
		/// method does nothing. StreamWriter replaces any existing file with the same name.
		/// </summary>
		private void SalvarArquivoXml(string nomeArquivo, string xmlString)
		{
			if (this._cFgServico.SalvarXmlServicos)
			{
				// With DiretorioSalvarXml "C:\xml" and name "12-env-lot.xml", the path is
				// "C:\xml\12-env-lot.xml"; the directory must already exist.
				using (StreamWriter streamWriter = new StreamWriter(((string.IsNullOrEmpty(this._cFgServico.DiretorioSalvarXml) ? this._path : this._cFgServico.DiretorioSalvarXml) + "\\") + nomeArquivo))
					streamWriter.WriteLine(xmlString);
			}
		}

		/// <summary>
		/// Wraps the request XML in a SOAP envelope for one service, passing state code,
		/// environment and version along with an operation name chosen by the service.
		/// tipoRecepcaoEvento does not affect the result.
		/// </summary>
		public string GeraSOAPServico(ServicoMDFe servico, TipoRecepcaoEvento tipoRecepcaoEvento, string versaoServico, string xml) {
			switch (servico) {
				case ServicoMDFe.MdfeStatusServico: {
					VersaoServico VersaoMDFeStatusServico = this._cFgServico.VersaoMDFeStatusServico;
					// cUF is passed as its integer enum value rendered as text, and tpAmb as its
					// integer value.
					return SoapMessage.SoapXmlMessageMDFe(((int)this._cFgServico.cUF).ToString(), (int)this._cFgServico.tpAmb, versaoServico, xml, "MDFeStatusServico");
				}
				case ServicoMDFe.MdfeRecepcao: {
					VersaoServico VersaoMDFeRecepcao = this._cFgServico.VersaoMDFeRecepcao;
					return SoapMessage.SoapXmlMessageMDFe(((int)this._cFgServico.cUF).ToString(), (int)this._cFgServico.tpAmb, versaoServico, xml, "MDFeRecepcao");
				}
				case ServicoMDFe.MdfeRetRecepcao: {
					VersaoServico VersaoMDFeRetRecepcao = this._cFgServico.VersaoMDFeRetRecepcao;
					return SoapMessage.SoapXmlMessageMDFe(((int)this._cFgServico.cUF).ToString(), (int)this._cFgServico.tpAmb, versaoServico, xml, "MDFeRetRecepcao");
				}
				case ServicoMDFe.MdfeConsultaProtocolo: {
					VersaoServico VersaoMDFeConsultaProtocolo = this._cFgServico.VersaoMDFeConsultaProtocolo;
					// The protocol query uses the operation name "MDFeConsulta" rather than the
					// enum name.
					return SoapMessage.SoapXmlMessageMDFe(((int)this._cFgServico.cUF).ToString(), (int)this._cFgServico.tpAmb, versaoServico, xml, "MDFeConsulta");
				}
				case ServicoMDFe.RecepcaoEvento:
					return SoapMessage.SoapXmlMessageMDFe(((int)this._cFgServico.cUF).ToString(), (int)this._cFgServico.tpAmb, versaoServico, xml, "MDFeRecepcaoEvento");
				case ServicoMDFe.MdfeConsultaNaoEncerrados: {
					VersaoServico VersaoMDFeConsultaNaoEncerrados = this._cFgServico.VersaoMDFeConsultaNaoEncerrados;
					// The open-manifest query uses the shortened operation name "MDFeConsNaoEnc".
					return SoapMessage.SoapXmlMessageMDFe(((int)this._cFgServico.cUF).ToString(), (int)this._cFgServico.tpAmb, versaoServico, xml, "MDFeConsNaoEnc");
				}
				// An unmapped service yields an empty envelope rather than an exception.
				default:
					return "";
			}
		}
		/// <summary>
		/// Queries service status and returns the parsed reply; xml is the status request, sent
		/// unchanged inside the envelope.
		/// </summary>
		public RetConsStatServMDFe_v3_00.TRetConsStatServ MDFeStatusServico(string xml)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeStatusServico, new VersaoServico?(this._cFgServico.VersaoMDFeStatusServico));
				string soapMensagem = "";
				string nameSpace = "";
				// Only versions ve101 and ve300 get a namespace; for any other version an empty
				// namespace is passed to the request.
				bool flag = this._cFgServico.VersaoMDFeStatusServico == VersaoServico.ve101 || this._cFgServico.VersaoMDFeStatusServico == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico/mdfeStatusServicoMDF";
				}
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.MdfeStatusServico, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
				// The return value is discarded; the endpoint is read afterwards from the static
				// field EnderecadorMDFe.endStatusServico.
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				// This request carries no key to name the file after, so a timestamp to the second
				// is used; two calls within one second write to the same file.
				this.SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-ped-sta.xml", xml);
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endStatusServico, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				// Takes the last child three levels down from the document (envelope, then body,
				// then result element), so the reply must have exactly that shape at its end.
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				this.SalvarArquivoXml(DateTime.Now.ToString("yyyyMMddHHmmss") + "-sta.xml", innerXml);
				// The result element's inner XML is what gets deserialized; the same text was
				// saved just before.
				return FuncoesXml.XmlToObjeto<RetConsStatServMDFe_v3_00.TRetConsStatServ>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				// Failures from parsing, the network call or deserialization reach the caller; the
				// response file is written only after the reply parses.
				throw ex;
			}
		}

		/// <summary>
		/// Submits a lot of MDF-e documents and returns the receipt reply.
		/// </summary>
		public RetEnviMDFe_v3_00.TRetEnviMDFe MDFeRecepcao(string xml)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeRecepcao, new VersaoServico?(this._cFgServico.VersaoMDFeRecepcao));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoMDFeRecepcao == VersaoServico.ve101 || this._cFgServico.VersaoMDFeRecepcao == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcao/mdfeRecepcaoLote";
				}
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.MdfeRecepcao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				// The request is deserialized first to get idLote for the file names, so malformed
				// input throws before any network call.
				EnviMDFe_v3_00.TEnviMDFe tEnviMDFe = FuncoesXml.XmlToObjeto<EnviMDFe_v3_00.TEnviMDFe>(xml);
				this.SalvarArquivoXml(tEnviMDFe.idLote + "-env-lot.xml", xml);
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endRecepcao, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				// The saved file holds the result element's outer XML, while the returned object
				// is built from its inner XML.
				string outerXml = lastChild.OuterXml;
				this.SalvarArquivoXml(tEnviMDFe.idLote + "-rec.xml", outerXml);
				return FuncoesXml.XmlToObjeto<RetEnviMDFe_v3_00.TRetEnviMDFe>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Queries the processing result of a submitted lot by the receipt number in the request.
		/// </summary>
		public RetConsReciMDFe_v3_00.TRetConsReciMDFe MDFeRetRecepcao(string xml)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeRetRecepcao, new VersaoServico?(this._cFgServico.VersaoMDFeRetRecepcao));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoMDFeRetRecepcao == VersaoServico.ve101 || this._cFgServico.VersaoMDFeRetRecepcao == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRetRecepcao/mdfeRetRecepcao";
				}
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.MdfeRetRecepcao, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				// nRec from the request names both saved files, e.g. nRec 123 gives
				// "123-ped-rec.xml" and "123-pro-rec.xml".
				ConsReciMDFe_v3_00.TConsReciMDFe tConsReciMDFe = FuncoesXml.XmlToObjeto<ConsReciMDFe_v3_00.TConsReciMDFe>(xml);
				this.SalvarArquivoXml(tConsReciMDFe.nRec + "-ped-rec.xml", xml);
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endRetRecepcao, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				this.SalvarArquivoXml(tConsReciMDFe.nRec + "-pro-rec.xml", innerXml);
				return FuncoesXml.XmlToObjeto<RetConsReciMDFe_v3_00.TRetConsReciMDFe>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Queries an MDF-e by key; on return, xml holds the reply's result inner XML instead of
		/// the original request.
		/// </summary>
		public RetConsSitMDFe_v3_00.TRetConsSitMDFe MDFeConsultaProtocolo(ref string xml)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeConsultaProtocolo, new VersaoServico?(this._cFgServico.VersaoMDFeConsultaProtocolo));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoMDFeConsultaProtocolo == VersaoServico.ve101 || this._cFgServico.VersaoMDFeConsultaProtocolo == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeConsulta/mdfeConsultaMDF";
				}
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.MdfeConsultaProtocolo, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				ConsSitMDFe_v3_00.TConsSitMDFe tConsSitMDFe = FuncoesXml.XmlToObjeto<ConsSitMDFe_v3_00.TConsSitMDFe>(xml);
				this.SalvarArquivoXml(tConsSitMDFe.chMDFe + "-ped-sit.xml", xml);
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endConsulta, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				this.SalvarArquivoXml(tConsSitMDFe.chMDFe + "-sit.xml", innerXml);
				// The replacement happens before the final deserialization, so if that step
				// throws, the caller's xml has already changed.
				xml = innerXml;
				return FuncoesXml.XmlToObjeto<RetConsSitMDFe_v3_00.TRetConsSitMDFe>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Queries manifests not yet closed for the identifier in the request.
		/// </summary>
		public RetConsMDFeNaoEnc_v3_00.TRetConsMDFeNaoEnc MDFeConsultaNaoEncerrados(string xml)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeConsultaNaoEncerrados, new VersaoServico?(this._cFgServico.VersaoMDFeConsultaNaoEncerrados));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoMDFeConsultaNaoEncerrados == VersaoServico.ve101 || this._cFgServico.VersaoMDFeConsultaNaoEncerrados == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeConsNaoEnc/mdfeConsNaoEnc";
				}
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.MdfeConsultaNaoEncerrados, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				ConsMDFeNaoEnc_v3_00.TConsMDFeNaoEnc tConsMDFeNaoEnc = FuncoesXml.XmlToObjeto<ConsMDFeNaoEnc_v3_00.TConsMDFeNaoEnc>(xml);
				// The request's Item value names the saved request and reply files.
				this.SalvarArquivoXml(tConsMDFeNaoEnc.Item + "-ped-nao-enc.xml", xml);
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endConsNaoEnc, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				this.SalvarArquivoXml(tConsMDFeNaoEnc.Item + "-nao-enc.xml", innerXml);
				return FuncoesXml.XmlToObjeto<RetConsMDFeNaoEnc_v3_00.TRetConsMDFeNaoEnc>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Sends a generic MDF-e event; the version is taken from VersaoRecepcaoEvento, shared by
		/// all four event methods.
		/// </summary>
		public RetEventoMDFe_v3_00.TRetEvento MDFeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, new VersaoServico?(this._cFgServico.VersaoRecepcaoEvento));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve101 || this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
				}
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
				// This variant reads the request with EventoMDFe_v1_00.TEvento; the other three
				// event methods use EventoMDFe_v3_00.TEvento, so the request must match that
				// schema for chMDFe to be found.
				EventoMDFe_v1_00.TEvento tEvento = FuncoesXml.XmlToObjeto<EventoMDFe_v1_00.TEvento>(xml);
				// The event's chMDFe names the files, so successive events for one MDF-e overwrite
				// each other's saved request and reply.
				this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-ped-eve.xml", xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-eve.xml", innerXml);
				return FuncoesXml.XmlToObjeto<RetEventoMDFe_v3_00.TRetEvento>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Sends a cancellation event; the flow matches MDFeRecepcaoEvento except that the request
		/// is read with the v3_00 event schema.
		/// </summary>
		public RetEventoMDFe_v3_00.TRetEvento MDFeRecepcaoEventoCancelamento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, new VersaoServico?(this._cFgServico.VersaoRecepcaoEvento));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve101 || this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
				}
				// tipoRecepcaoEvento is forwarded but does not change the envelope, so
				// cancellation is distinguished only by the event XML itself.
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
				EventoMDFe_v3_00.TEvento tEvento = FuncoesXml.XmlToObjeto<EventoMDFe_v3_00.TEvento>(xml);
                this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-ped-eve.xml", xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-eve.xml", innerXml);
				return FuncoesXml.XmlToObjeto<RetEventoMDFe_v3_00.TRetEvento>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		/// <summary>
		/// Sends a closing event through the same endpoint and steps as the other event methods.
		/// </summary>
		public RetEventoMDFe_v3_00.TRetEvento MDFeRecepcaoEventoEncerramento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, new VersaoServico?(this._cFgServico.VersaoRecepcaoEvento));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve101 || this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
				}
				// Building the envelope before parsing the request means a malformed request still
				// fails before anything is sent.
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
				EventoMDFe_v3_00.TEvento tEvento = FuncoesXml.XmlToObjeto<EventoMDFe_v3_00.TEvento>(xml);
				this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-ped-eve.xml", xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
                result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, soapMensagem, nameSpace, this._certificado);
                XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-eve.xml", innerXml);
				return FuncoesXml.XmlToObjeto<RetEventoMDFe_v3_00.TRetEvento>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Sends a driver-inclusion event through the same endpoint and steps as the other event
		/// methods.
		/// </summary>
		public RetEventoMDFe_v3_00.TRetEvento MDFeRecepcaoEventoIncCondutor(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
		{
			string result = string.Empty;
			try
			{
				string versaoServico = Auxiliar.VersaoServicoParaString(ServicoCTe.RecepcaoEvento, new VersaoServico?(this._cFgServico.VersaoRecepcaoEvento));
				string soapMensagem = "";
				string nameSpace = "";
				bool flag = this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve101 || this._cFgServico.VersaoRecepcaoEvento == VersaoServico.ve300;
				if (flag)
				{
					nameSpace = "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoEvento/mdfeRecepcaoEvento";
				}
				soapMensagem = this.GeraSOAPServico(ServicoMDFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico, xml);
				EventoMDFe_v3_00.TEvento tEvento = FuncoesXml.XmlToObjeto<EventoMDFe_v3_00.TEvento>(xml);
				this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-ped-eve.xml", xml);
				EnderecadorMDFe.obterEnderecoWebService(this._cFgServico.cUF, (int)this._cFgServico.tpAmb);
				SefazWebRequest sefazWebRequest = new SefazWebRequest();
				result = sefazWebRequest.RequestWebService(EnderecadorMDFe.endRecepcaoEvento, soapMensagem, nameSpace, this._certificado);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(result);
				XmlNode lastChild = xmlDocument.LastChild.LastChild.LastChild;
				string innerXml = lastChild.InnerXml;
				// The reply file shares the -eve suffix with the other event methods, so a later
				// event of any type for the same key replaces it.
				this.SalvarArquivoXml(tEvento.infEvento.chMDFe + "-eve.xml", innerXml);
				return FuncoesXml.XmlToObjeto<RetEventoMDFe_v3_00.TRetEvento>(lastChild.InnerXml);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
