using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SEFAZ.Servicos.Classes.Utils;

namespace SEFAZ.Servicos.Sefaz
{
    /// <summary>
    /// Cliente dos serviços da NF-e 4.00, no mesmo molde de NFeServicos: cada método monta o SOAP, envia com
    /// o certificado, salva o pedido e o retorno quando configurado e desserializa o resultado. Os endereços
    /// vêm de webserviceNF_v4.00.xml. A classe não tem membros estáticos nem tipos aninhados, por causa do
    /// using static em SefazNFe_v4_00.
    /// </summary>
    public class NFeServicos_v4_00
    {
        private readonly X509Certificate2 _certificado;
        private readonly ConfiguracaoServico _cFgServico;
        private readonly string _path;

        public NFeServicos_v4_00(ConfiguracaoServico cFgServico, bool IsA3)
        {
            _cFgServico = cFgServico;
            // O valor de IsA3 não é lido: este construtor sempre obtém o certificado pelo A3.
            _certificado = DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(cFgServico.Certificado);
            _path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private void SalvarArquivoXml(string nomeArquivo, string xmlString)
        {
            if (!_cFgServico.SalvarXmlServicos) return;

            using (var streamWriter = new StreamWriter(
                (string.IsNullOrEmpty(_cFgServico.DiretorioSalvarXml) ? _path : _cFgServico.DiretorioSalvarXml) + @"\" + nomeArquivo))
                streamWriter.WriteLine(xmlString);
        }

        /// <summary>
        /// Texto do primeiro elemento com o nome dado; dá o nome dos arquivos salvos.
        /// </summary>
        private string ValorTag(string xml, string tag)
        {
            var documento = new XmlDocument();
            documento.LoadXml(xml);
            var no = documento.GetElementsByTagName(tag)[0];
            return no == null ? "" : no.InnerText;
        }

        /// <summary>
        /// Monta o SOAP do serviço. Nos serviços 4.00 a operação termina em "4" e SoapMessage não põe o
        /// cabeçalho (versão 4.00 ou NFeRecepcaoEvento4).
        /// </summary>
        private string GeraSOAPServico(ServicoNFe servico, TipoRecepcaoEvento tipoRecepcaoEvento, string versaoServico, string xml)
        {
            var soapString = "";

            switch (servico)
            {
                case ServicoNFe.NFeAutorizacao:
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "NFeAutorizacao4");
                    break;
                case ServicoNFe.NfeConsultaProtocolo:
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "NFeConsultaProtocolo4");
                    break;
                case ServicoNFe.NfeInutilizacao:
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "NFeInutilizacao4");
                    break;
                // Cancelamento, carta de correção e manifestação usam a mesma operação.
                case ServicoNFe.RecepcaoEvento:
                    soapString = SoapMessage.SoapXmlMessageNFe(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "NFeRecepcaoEvento4");
                    break;
                // A distribuição (1.00) não mudou na 4.00.
                case ServicoNFe.NFeDistribuicaoDFe:
                case ServicoNFe.NfeDownloadNF:
                    soapString = SoapMessage.SoapXmlMessageDistDFeInt(((int)_cFgServico.cUF).ToString(), (int)_cFgServico.tpAmb, versaoServico, xml, "NFeDistribuicaoDFe");
                    break;
            }

            return soapString;
        }

        /// <summary>
        /// Envia o lote assinado para autorização. Os arquivos levam o idLote.
        /// </summary>
        public RetEnviNFe_v4_00.TRetEnviNFe NFeAutorizacao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NFeAutorizacao,
                    _cFgServico.VersaoNFeAutorizacao);
                var urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4/nfeAutorizacaoLote";

                var soapString = GeraSOAPServico(ServicoNFe.NFeAutorizacao, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);

                // Só ve400 faz o EnderecadorNFe ler webserviceNF_v4.00.xml.
                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, VersaoServico.ve400);

                var requestWebService = new SefazWebRequest();
                var idLote = ValorTag(xml, "idLote");
                SalvarArquivoXml(idLote + "-env-lot.xml", xml);
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endAutorizacao, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlConsEnvi = new XmlDocument();
                xmlConsEnvi.LoadXml(retorno);
                // Envelope, Body e o elemento de resultado; o conteúdo deste é o retEnviNFe.
                var nodeConsEnvi = xmlConsEnvi.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeConsEnvi.InnerXml;
                SalvarArquivoXml(idLote + "-rec.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<RetEnviNFe_v4_00.TRetEnviNFe>(nodeConsEnvi.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Consulta a situação da NF-e pela chave. Os arquivos levam a chave.
        /// </summary>
        public RetConsSitNFe_v4_00.TRetConsSitNFe NFeConsultaProtocolo(string xml)
        {
            var retorno = string.Empty;
            try
            {
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeConsultaProtocolo,
                    _cFgServico.VersaoNfeConsultaProtocolo);
                var urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4/nfeConsultaNF";

                var soapString = GeraSOAPServico(ServicoNFe.NfeConsultaProtocolo, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);

                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, VersaoServico.ve400);

                var requestWebService = new SefazWebRequest();
                var chNFe = ValorTag(xml, "chNFe");
                SalvarArquivoXml(chNFe + "-ped-sit.xml", xml);
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endConsulta, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlConsSit = new XmlDocument();
                xmlConsSit.LoadXml(retorno);
                var nodeConsSit = xmlConsSit.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeConsSit.InnerXml;
                SalvarArquivoXml(chNFe + "-sit.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<RetConsSitNFe_v4_00.TRetConsSitNFe>(nodeConsSit.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inutiliza uma faixa de números. Os arquivos levam o Id do infInut.
        /// </summary>
        public RetInutNFe_v4_00.TRetInutNFe NFeInutilizacao(string xml)
        {
            var retorno = string.Empty;
            try
            {
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.NfeInutilizacao,
                    _cFgServico.VersaoNfeInutilizacao);
                var urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4/nfeInutilizacaoNF";

                var soapString = GeraSOAPServico(ServicoNFe.NfeInutilizacao, TipoRecepcaoEvento.Nenhum, versaoServico,
                    xml);
                var documento = new XmlDocument();
                documento.LoadXml(xml);
                var id = ((XmlElement)documento.GetElementsByTagName("infInut")[0]).GetAttribute("Id");
                SalvarArquivoXml(id + "-ped-inu.xml", xml);

                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, VersaoServico.ve400);

                var requestWebService = new SefazWebRequest();
                retorno = requestWebService.RequestWebService(
                    EnderecadorNFe.endInutilizacao, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlRetInut = new XmlDocument();
                xmlRetInut.LoadXml(retorno);
                var nodeRetInut = xmlRetInut.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetInut.InnerXml;
                SalvarArquivoXml(id + "-inu.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<RetInutNFe_v4_00.TRetInutNFe>(nodeRetInut.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Envia um lote de eventos (cancelamento, carta de correção) ao endereço de eventos da UF.
        /// </summary>
        public RetEnvEvento_v1_00.TRetEnvEvento NFeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            return EnviarEvento(xml, tipoRecepcaoEvento, false);
        }

        /// <summary>
        /// Envia um lote de eventos da manifestação do destinatário ao endereço de eventos do ambiente nacional.
        /// </summary>
        public RetEnvEvento_v1_00.TRetEnvEvento MDeRecepcaoEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento)
        {
            return EnviarEvento(xml, tipoRecepcaoEvento, true);
        }

        private RetEnvEvento_v1_00.TRetEnvEvento EnviarEvento(string xml, TipoRecepcaoEvento tipoRecepcaoEvento, bool manifestacao)
        {
            var retorno = string.Empty;
            try
            {
                var versaoServico = Auxiliar.VersaoServicoParaString(ServicoNFe.RecepcaoEvento,
                    _cFgServico.VersaoRecepcaoEvento);
                var urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4/nfeRecepcaoEvento";

                var soapString = GeraSOAPServico(ServicoNFe.RecepcaoEvento, tipoRecepcaoEvento, versaoServico,
                    xml);

                var idLote = ValorTag(xml, "idLote");
                SalvarArquivoXml(idLote + "-ped-eve.xml", xml);

                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, VersaoServico.ve400);

                var requestWebService = new SefazWebRequest();
                // Como em NFeServicos, a manifestação vai por RequestWebService2 a endRecepcaoEventoMDe.
                if (manifestacao)
                {
                    retorno = requestWebService.RequestWebService2(
                        EnderecadorNFe.endRecepcaoEventoMDe, // endereço do webservice
                        soapString, // mensagem para o serviço
                        urlNamespace, // url do namespace
                        _certificado // certificado digital a ser utilizado na conexão
                        );
                }
                else
                {
                    retorno = requestWebService.RequestWebService(
                        EnderecadorNFe.endRecepcaoEvento, // endereço do webservice
                        soapString, // mensagem para o serviço
                        urlNamespace, // url do namespace
                        _certificado // certificado digital a ser utilizado na conexão
                        );
                }
                var xmlRetEnvEvento = new XmlDocument();
                xmlRetEnvEvento.LoadXml(retorno);
                var nodeRetEnvEvento = xmlRetEnvEvento.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetEnvEvento.InnerXml;
                SalvarArquivoXml(idLote + "-eve.xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<RetEnvEvento_v1_00.TRetEnvEvento>(nodeRetEnvEvento.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Consulta os documentos de interesse pela distribuição (distNSU).
        /// </summary>
        public RetDistDFeInt_v1_01.retDistDFeInt NFeDistribuicaoDFe(string xml)
        {
            return Distribuicao(xml, ServicoNFe.NFeDistribuicaoDFe, _cFgServico.VersaoNFeDistribuicaoDFe, "distDFe");
        }

        /// <summary>
        /// Baixa uma NF-e pela chave pela distribuição (consChNFe).
        /// </summary>
        public RetDistDFeInt_v1_01.retDistDFeInt NFeDownloadNf(string xml)
        {
            return Distribuicao(xml, ServicoNFe.NfeDownloadNF, _cFgServico.VersaoNfeDownloadNF, "down");
        }

        private RetDistDFeInt_v1_01.retDistDFeInt Distribuicao(string xml, ServicoNFe servico, VersaoServico versao, string sufixo)
        {
            var retorno = string.Empty;
            try
            {
                var versaoServico = Auxiliar.VersaoServicoParaString(servico, versao);
                var urlNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe/nfeDistDFeInteresse";

                var soapString = GeraSOAPServico(servico, TipoRecepcaoEvento.Nenhum, versaoServico, xml);
                var cnpj = ValorTag(xml, "CNPJ");
                SalvarArquivoXml(cnpj + "-ped-" + sufixo + ".xml", xml);

                EnderecadorNFe.obterEnderecoWebService(_cFgServico.cUF, (int)_cFgServico.tpAmb, _cFgServico.tpEmis, VersaoServico.ve400);

                var requestWebService = new SefazWebRequest();
                retorno = requestWebService.RequestWebService2(
                    servico == ServicoNFe.NfeDownloadNF ? EnderecadorNFe.endDownloadNF : EnderecadorNFe.endDistribuicaoNFe, // endereço do webservice
                    soapString, // mensagem para o serviço
                    urlNamespace, // url do namespace
                    _certificado // certificado digital a ser utilizado na conexão
                    );
                var xmlRetDistDFeInt = new XmlDocument();
                xmlRetDistDFeInt.LoadXml(retorno);
                // Envelope, Body, nfeDistDFeInteresseResponse e nfeDistDFeInteresseResult; o conteúdo deste
                // é o retDistDFeInt.
                var nodeRetDistDFeInt = xmlRetDistDFeInt.LastChild.LastChild.LastChild.LastChild;
                var xmlRetorno = nodeRetDistDFeInt.InnerXml;
                SalvarArquivoXml(cnpj + "-" + sufixo + ".xml", xmlRetorno);

                return FuncoesXml.XmlToObjeto<RetDistDFeInt_v1_01.retDistDFeInt>(nodeRetDistDFeInt.InnerXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
