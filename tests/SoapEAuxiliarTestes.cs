/*
 * Checks the SOAP envelopes built for each service family and the version strings chosen per
 * service. NF-e 4.00-style services get no header block, while 3.10 puts versaoDados and cUF in
 * nfeCabecMsg. CT-e, MDF-e and DFe distribution each use their own namespace and wrapping.
 */
using SEFAZ.Servicos.Classes.Utils;
using SEFAZ.Servicos.Sefaz;
using Xunit;

namespace Tests
{
    public class SoapEAuxiliarTestes
    {
        [Fact]
        public void NFe400_SemCabecalho_NFe310_ComVersaoDados()
        {
            string soap400 = SoapMessage.SoapXmlMessageNFe("35", 2, "4.00", "<consStatServ/>", "NFeStatusServico4");
            Assert.DoesNotContain("nfeCabecMsg", soap400);
            Assert.Contains("<nfeDadosMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4\"><consStatServ/></nfeDadosMsg>", soap400);

            string soap310 = SoapMessage.SoapXmlMessageNFe("35", 2, "3.10", "<consStatServ/>", "NfeStatusServico2");
            Assert.Contains("<versaoDados>3.10</versaoDados><cUF>35</cUF>", soap310);

            // The event request has version 1.00 and still gets no header when the service name is
            // NFeRecepcaoEvento4.
            Assert.DoesNotContain("nfeCabecMsg", SoapMessage.SoapXmlMessageNFe("35", 2, "1.00", "<envEvento/>", "NFeRecepcaoEvento4"));
        }

        [Fact]
        public void CTeMDFeDistribuicao_Envelopes()
        {
            // The CT-e header lists cUF before versaoDados, the reverse of the NF-e 3.10 order.
            Assert.Contains("<cteCabecMsg xmlns=\"http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico\"><cUF>35</cUF><versaoDados>3.00</versaoDados>",
                SoapMessage.SoapXmlMessageCTe("35", 2, "3.00", "<x/>", "CteStatusServico"));
            Assert.Contains("<mdfeDadosMsg xmlns=\"http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico\"><x/></mdfeDadosMsg>",
                SoapMessage.SoapXmlMessageMDFe("35", 2, "3.00", "<x/>", "MDFeStatusServico"));
            // For distribution, nfeDadosMsg sits inside an nfeDistDFeInteresse element that
            // carries the service namespace.
            Assert.Contains("<nfeDistDFeInteresse xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe\"><nfeDadosMsg><x/></nfeDadosMsg></nfeDistDFeInteresse>",
                SoapMessage.SoapXmlMessageDistDFeInt("91", 2, "1.01", "<x/>", "NFeDistribuicaoDFe"));
        }

        [Fact]
        public void VersoesPorServico()
        {
            Assert.Equal("4.00", Auxiliar.VersaoServicoParaString(ServicoNFe.NFeAutorizacao, VersaoServico.ve400));
            // The same enum value gives 2.01 for protocol query but 2.00 for status, so the string
            // depends on the service as well as the version.
            Assert.Equal("2.01", Auxiliar.VersaoServicoParaString(ServicoNFe.NfeConsultaProtocolo, VersaoServico.ve200));
            Assert.Equal("2.00", Auxiliar.VersaoServicoParaString(ServicoNFe.NfeStatusServico, VersaoServico.ve200));
            Assert.Equal("3.00", Auxiliar.VersaoServicoParaString(ServicoCTe.CteRecepcao, VersaoServico.ve300));
            Assert.Equal("3.00", Auxiliar.VersaoServicoParaString(ServicoMDFe.MdfeRecepcao, VersaoServico.ve300));
            Assert.Equal("SVCAN", Auxiliar.TipoEmissaoParaString(TipoEmissao.teSVCAN));
        }
    }
}
