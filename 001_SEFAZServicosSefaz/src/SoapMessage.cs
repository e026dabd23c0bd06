namespace SEFAZ.Servicos.Sefaz
{
    /// <summary>
    /// Esta classe contém os métodos que montam a mensagem SOAP de envio para SEFAZ. 
    /// </summary>
    public class SoapMessage
    {
        #region SoapXmlMessageNFe(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)

        /// <summary>
        /// SoapXmlMessageNFe - Método que retorna uma string que representa a mensagem SOAP 
        /// compatível com o envio e retorno de dados da Sefaz
        /// </summary>
        /// <param name="cUF"></param>
        /// <param name="ambiente">1-produção 2-homologação</param>
        /// <param name="versao"></param>
        /// <param name="xml"></param>
        /// <param name="qualificadorAbreviado"></param>
        /// <returns></returns>
        public static string SoapXmlMessageNFe(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)
        {
            // The envelope is built by plain concatenation. cUF, versao, qualificadorAbreviado and
            // xml are inserted without escaping, so xml must already be a well-formed fragment
            // with no XML declaration of its own.
            string _soap = "";
            string _cuf = "";            
            string _msgCabec = "";
            string _xml = "";

            _soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            _soap += "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ";
            _soap += "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ";
            // This is the SOAP 1.2 envelope namespace, paired with the application/soap+xml
            // content type that SefazWebRequest sends.
            _soap += "xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\">";

            // Versão da NFe 4.00 o Header mudou
            if (versao != "4.00" && qualificadorAbreviado != "NFeRecepcaoEvento4")
            {
                // The header is written only when versao is not exactly "4.00" and the service is
                // not NFeRecepcaoEvento4. Both comparisons are ordinal and case-sensitive, so a
                // versao of "4.0" still gets a header.
                _soap += "<soap:Header>";
                _soap += "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/" + qualificadorAbreviado + "\">";

                // In the NF-e header versaoDados comes before cUF, whereas the CT-e and MDF-e
                // headers use the reverse order.
                _cuf = "<versaoDados>";
                _cuf += versao;
                _cuf += "</versaoDados>";

                _cuf += "<cUF>";
                _cuf += cUF;
                _cuf += "</cUF>";

                _msgCabec = _cuf;

                _soap += _msgCabec;
                _soap += "</nfeCabecMsg>";
                _soap += "</soap:Header>";
            }

            _soap += "<soap:Body>";
            _soap += "<nfeDadosMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/" + qualificadorAbreviado + "\">";

            _xml = xml;

            _soap += _xml;

            _soap += "</nfeDadosMsg>";
            _soap += "</soap:Body>";
            _soap += "</soap:Envelope>";

            return _soap;
        }
        #endregion

        #region SoapXmlMessageDistDFeInt(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)

        /// <summary>
        /// SoapXmlMessageDistDFeInt - Método que retorna uma string que representa a mensagem SOAP 
        /// compatível com o envio e retorno de dados da Sefaz
        /// </summary>
        /// <param name="cUF"></param>
        /// <param name="ambiente">1-produção 2-homologação</param>
        /// <param name="versao"></param>
        /// <param name="xml"></param>
        /// <param name="qualificadorAbreviado"></param>
        /// <returns></returns>
        public static string SoapXmlMessageDistDFeInt(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)
        {
            string _soap = "";
            string _xml = "";
            
            // This envelope never has a SOAP header, whatever the version or state code.
            _soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            _soap += "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ";
            _soap += "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ";
            _soap += "xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\">";
            _soap += "<soap:Body>";
            _soap += "<nfeDistDFeInteresse xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/" + qualificadorAbreviado + "\">";
            // nfeDadosMsg declares no xmlns of its own, so it inherits the default namespace
            // declared on nfeDistDFeInteresse.
            _soap += "<nfeDadosMsg>";

            _xml = xml;

            _soap += _xml;
            _soap += "</nfeDadosMsg>";
            _soap += "</nfeDistDFeInteresse>";
            _soap += "</soap:Body>";
            _soap += "</soap:Envelope>";

            return _soap;
        }
        #endregion

        #region SoapXmlMessageCTe(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)

        /// <summary>
        /// SoapXmlMessageCTe - Método que retorna uma string que representa a mensagem SOAP 
        /// compatível com o envio e retorno de dados da Sefaz
        /// </summary>
        /// <param name="cUF"></param>
        /// <param name="ambiente">1-produção 2-homologação</param>
        /// <param name="versao"></param>
        /// <param name="xml"></param>
        /// <param name="qualificadorAbreviado"></param>
        /// <returns></returns>
        public static string SoapXmlMessageCTe(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)
        {
            string _soap = "";
            string _cuf = "";            
            string _msgCabec = "";
            string _xml = "";

            _soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            _soap += "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ";
            _soap += "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ";
            _soap += "xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\">";

            // CT-e always sends the header, whatever the version, unlike the NF-e envelope.
            _soap += "<soap:Header>";
            _soap += "<cteCabecMsg xmlns=\"http://www.portalfiscal.inf.br/cte/wsdl/" + qualificadorAbreviado + "\">";

            // cUF precedes versaoDados here, the reverse of the NF-e header.
            _cuf = "<cUF>";
            _cuf += cUF;
            _cuf += "</cUF>";

            _cuf += "<versaoDados>";
            _cuf += versao;
            _cuf += "</versaoDados>";

            _msgCabec = _cuf;

            _soap += _msgCabec;
            _soap += "</cteCabecMsg>";
            _soap += "</soap:Header>";

            _soap += "<soap:Body>";
            _soap += "<cteDadosMsg xmlns=\"http://www.portalfiscal.inf.br/cte/wsdl/" + qualificadorAbreviado + "\">";

            _xml = xml;

            _soap += _xml;

            _soap += "</cteDadosMsg>";
            _soap += "</soap:Body>";
            _soap += "</soap:Envelope>";

            return _soap;
        }
        #endregion

        #region SoapXmlMessageMDFe(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)

        /// <summary>
        /// SoapXmlMessageMDFe - Método que retorna uma string que representa a mensagem SOAP 
        /// compatível com o envio e retorno de dados da Sefaz
        /// </summary>
        /// <param name="cUF"></param>
        /// <param name="ambiente">1-produção 2-homologação</param>
        /// <param name="versao"></param>
        /// <param name="xml"></param>
        /// <param name="qualificadorAbreviado"></param>
        /// <returns></returns>
        public static string SoapXmlMessageMDFe(string cUF, int ambiente, string versao, string xml, string qualificadorAbreviado)
        {
            string _soap = "";
            string _cuf = "";            
            string _msgCabec = "";
            string _xml = "";

            // Only this declaration spells UTF-8 in upper case. XML encoding names are
            // case-insensitive, so it is equivalent to the others.
            _soap = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            _soap += "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ";
            _soap += "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" ";
            _soap += "xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\">";

            _soap += "<soap:Header>";
            // MDF-e always sends the header, and its namespace lives under mdfe/wsdl instead of
            // nfe or cte.
            _soap += "<mdfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/mdfe/wsdl/" + qualificadorAbreviado + "\">";

            _cuf = "<cUF>";
            _cuf += cUF;
            _cuf += "</cUF>";

            _cuf += "<versaoDados>";
            _cuf += versao;
            _cuf += "</versaoDados>";

            _msgCabec = _cuf;

            _soap += _msgCabec;
            _soap += "</mdfeCabecMsg>";
            _soap += "</soap:Header>";

            _soap += "<soap:Body>";
            _soap += "<mdfeDadosMsg xmlns=\"http://www.portalfiscal.inf.br/mdfe/wsdl/" + qualificadorAbreviado + "\">";

            _xml = xml;

            _soap += _xml;

            _soap += "</mdfeDadosMsg>";
            _soap += "</soap:Body>";
            _soap += "</soap:Envelope>";

            return _soap;
        }
        #endregion
    }
}
