/*
 * Checks how the static EnderecadorNFe, EnderecadorCTe and EnderecadorMDFe pick stub URLs from the
 * webservice*.xml files that Configuracao.Preparar places where they are read. Each
 * obterEnderecoWebService call overwrites the static endpoint properties, so each assertion reads
 * them right after the call it tests. The assertions show that the second argument 2 selects
 * Homologacao and 1 selects Producao in the path.
 */
using System;
using System.IO;
using SEFAZ.Servicos.Classes.Utils;
using SEFAZ.Servicos.Sefaz;
using Xunit;

namespace Tests
{
    public class EnderecadorTestes
    {
        public EnderecadorTestes()
        {
            // Runs before every test, so the copied files are there again even though
            // ArquivoAusente_Falha moves one of them away.
            Configuracao.Preparar();
        }

        [Fact]
        public void NFe_EscolheEstadoAmbienteEVersao()
        {
            // With ve310 the NF-e paths are under /nfe/, while ve400 (below) uses /nfe4/.
            EnderecadorNFe.obterEnderecoWebService(Estado.SP, 2, TipoEmissao.teNormal, VersaoServico.ve310);
            Assert.Equal("http://localhost:8090/nfe/SP/Homologacao/Autorizacao", EnderecadorNFe.endAutorizacao);
            Assert.Equal("http://localhost:8090/nfe/SP/Homologacao/RecepcaoEventoMDe", EnderecadorNFe.endRecepcaoEventoMDe);

            EnderecadorNFe.obterEnderecoWebService(Estado.SP, 1, TipoEmissao.teNormal, VersaoServico.ve310);
            Assert.Equal("http://localhost:8090/nfe/SP/Producao/StatusServico", EnderecadorNFe.endStatusServico);

            EnderecadorNFe.obterEnderecoWebService(Estado.PR, 2, TipoEmissao.teNormal, VersaoServico.ve400);
            Assert.Equal("http://localhost:8090/nfe4/PR/Homologacao/NFeDistribuicaoDFe", EnderecadorNFe.endDistribuicaoNFe);
        }

        [Fact]
        public void NFe_ContingenciaPeloEstado()
        {
            // The contingency host follows the state, not the type requested: SP with teSVCRS
            // resolves to SVC-AN, and PR with teSVCAN resolves to SVC-RS.
            EnderecadorNFe.obterEnderecoWebService(Estado.SP, 2, TipoEmissao.teSVCRS, VersaoServico.ve400);
            Assert.Equal("http://localhost:8090/nfe4/SVC-AN/Homologacao/Autorizacao", EnderecadorNFe.endAutorizacao);

            EnderecadorNFe.obterEnderecoWebService(Estado.PR, 2, TipoEmissao.teSVCAN, VersaoServico.ve400);
            Assert.Equal("http://localhost:8090/nfe4/SVC-RS/Homologacao/Autorizacao", EnderecadorNFe.endAutorizacao);
        }

        [Fact]
        public void CTe_ContingenciaPeloEstado()
        {
            // The CT-e lookup takes no service version, only state, environment and emission type.
            EnderecadorCTe.obterEnderecoWebService(Estado.SP, 2, TipoEmissaoCT.teNormal);
            Assert.Equal("http://localhost:8090/cte/SP/Homologacao/CTeRecepcaoOS", EnderecadorCTe.endRecepcaoCTeOS);

            // The same crossing holds for CT-e: SP with teSVCSP goes to SVRS, and PR with teSVCRS
            // goes to SVSP.
            EnderecadorCTe.obterEnderecoWebService(Estado.SP, 1, TipoEmissaoCT.teSVCSP);
            Assert.Equal("http://localhost:8090/cte/SVRS/Producao/Recepcao", EnderecadorCTe.endRecepcao);

            EnderecadorCTe.obterEnderecoWebService(Estado.PR, 2, TipoEmissaoCT.teSVCRS);
            Assert.Equal("http://localhost:8090/cte/SVSP/Homologacao/Recepcao", EnderecadorCTe.endRecepcao);
        }

        [Fact]
        public void MDFe_LeEstadoEAmbiente()
        {
            EnderecadorMDFe.obterEnderecoWebService(Estado.SP, 2);
            Assert.Equal("http://localhost:8090/mdfe/SP/Homologacao/ConsNaoEnc", EnderecadorMDFe.endConsNaoEnc);
        }

        [Fact]
        public void EstadoSemEndereco_Falha()
        {
            // AC has no entry in the files, so all three lookups throw. Only the NF-e message
            // prefix is checked.
            var erro = Assert.Throws<Exception>(() => EnderecadorNFe.obterEnderecoWebService(Estado.AC, 2, TipoEmissao.teNormal, VersaoServico.ve400));
            Assert.StartsWith("Estado informado", erro.Message);
            Assert.Throws<Exception>(() => EnderecadorCTe.obterEnderecoWebService(Estado.AC, 2, TipoEmissaoCT.teNormal));
            Assert.Throws<Exception>(() => EnderecadorMDFe.obterEnderecoWebService(Estado.AC, 2));
        }

        [Fact]
        public void ArquivoAusente_Falha()
        {
            // The path is built the way the Enderecador reads it, which is not necessarily the
            // copy in the binaries folder.
            string arquivo = Configuracao.ArquivoLido("webserviceMDF.xml");
            File.Move(arquivo, arquivo + ".bak");
            try
            {
                // The error message must name the missing file.
                var erro = Assert.Throws<Exception>(() => EnderecadorMDFe.obterEnderecoWebService(Estado.SP, 2));
                Assert.Contains("webserviceMDF.xml", erro.Message);
            }
            finally
            {
                // Restoring in finally keeps the file in place for later tests even when an
                // assertion above fails.
                File.Move(arquivo + ".bak", arquivo);
            }
        }
    }
}
