/*
 * Runs the CT-e 2.00 client (CTeServicos) and the 3.00 client (CTeServicos_v3_00) against the
 * SEFAZ stub on full flows: status, lot reception with receipt polling, protocol query, events,
 * cancellation, CT-e OS and number inutilization. Requests come from the Documentos helpers
 * already signed. The stub keeps its state for the whole run, so each flow draws fresh document
 * numbers from Numero. The 2.00 client exposes typed protocol fields, while the 3.00 client
 * returns protocols as XmlElement, which are read through Texto.
 */
using SEFAZ.Servicos.Classes.Utils;
using SEFAZ.Servicos.Sefaz;
using Xunit;
using static Tests.Documentos;

namespace Tests
{
    /// <summary>
    /// CTeServicos (CT-e 2.00) e CTeServicos_v3_00 contra o substituto da SEFAZ.
    /// </summary>
    public class CTeServicosTestes
    {
        public CTeServicosTestes()
        {
            // The stub sits behind a Lazy, so only the first test that constructs this class
            // starts it.
            Configuracao.IniciarSefaz();
        }

        /// <summary>
        /// Both clients get the same state, homologation environment, emission type and test
        /// certificate. Every per-service version is set to the same value, so each call uses one
        /// layout.
        /// </summary>
        private static ConfiguracaoServicoCTe Config(VersaoServico versao)
        {
            return new ConfiguracaoServicoCTe
            {
                cUF = Estado.SP, tpAmb = TipoAmbiente.taHomologacao, tpEmis = TipoEmissaoCT.teNormal,
                Certificado = { Arquivo = Configuracao.ArquivoCertificado, Senha = Configuracao.SenhaCertificado },
                VersaoCteStatusServico = versao, VersaoCteRecepcao = versao, VersaoCteRetRecepcao = versao,
                VersaoCteConsultaProtocolo = versao, VersaoCteInutilizacao = versao, VersaoRecepcaoEvento = versao
            };
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so both clients are rebuilt every time.
        /// </summary>
        private readonly CTeServicos _v200 = new CTeServicos(Config(VersaoServico.ve200));
        private readonly CTeServicos_v3_00 _v300 = new CTeServicos_v3_00(Config(VersaoServico.ve300));

        /// <summary>
        /// Builds the request for the situation query of one key, used before and after
        /// cancellation.
        /// </summary>
        private static string Consulta(string versao, string chave)
        {
            return Pedido("consSitCTe", "cte", versao, "<xServ>CONSULTAR</xServ><chCTe>" + chave + "</chCTe>");
        }

        /// <summary>
        /// A cancellation must cite the protocol number returned when the CT-e was authorized.
        /// </summary>
        private static string Cancelamento(string nProt)
        {
            return "<evCancCTe><descEvento>Cancelamento</descEvento><nProt>" + nProt + "</nProt><xJust>Frete contratado por engano</xJust></evCancCTe>";
        }

        private const string Correcao = "<evCCeCTe><descEvento>Carta de Correcao</descEvento><infCorrecao><grupoAlterado>ide</grupoAlterado>"
            + "<campoAlterado>natOp</campoAlterado><valorAlterado>Frete</valorAlterado></infCorrecao><xCondUso>Condicoes de uso</xCondUso></evCCeCTe>";

        [Fact]
        public void StatusServico()
        {
            Assert.Equal("107", _v200.CTeStatusServico(Pedido("consStatServCte", "cte", "2.00", "<xServ>STATUS</xServ>")).cStat);
            Assert.Equal("107", _v300.CTeStatusServico(Pedido("consStatServCte", "cte", "3.00", "<xServ>STATUS</xServ>")).cStat);
        }

        [Fact]
        public void CTe200_Lote_Recibo_Consulta_Eventos_Cancelamento()
        {
            // A fresh number gives a key the stub has not seen earlier in this run.
            var chave = Chave("57", Numero());
            var recibo = _v200.CTeRecepcao(Lote("CTe", "2.00", chave));
            Assert.Equal("103", recibo.cStat);
            // The receipt number from the lot reception is what the return request polls with.
            var retorno = _v200.CTeRetRecepcao(Pedido("consReciCTe", "cte", "2.00", "<nRec>" + recibo.infRec.nRec + "</nRec>"));
            Assert.Equal("104", retorno.cStat);
            // Assert.Single also checks that a one-document lot yields exactly one protocol.
            var protocolo = Assert.Single(retorno.protCTe).infProt;
            Assert.Equal(new[] { "100", chave }, new[] { protocolo.cStat, protocolo.chCTe });
            // The query must return the same protocol number that the receipt poll returned.
            Assert.Equal(protocolo.nProt, _v200.CTeConsultaProtocolo(Consulta("2.00", chave)).protCTe.infProt.nProt);

            var cce = _v200.CTeRecepcaoEventoCartaCorrecao(Evento("cte", "2.00", chave, "110110", 1, Correcao), TipoRecepcaoEvento.Nenhum);
            Assert.Equal("135", cce.infEvento.cStat);
            Assert.NotEmpty(cce.infEvento.nProt);
            // A second correction letter with sequence 2 goes through the generic event method and
            // must also be accepted.
            Assert.Equal("135", _v200.CTeRecepcaoEvento(Evento("cte", "2.00", chave, "110110", 2, Correcao), TipoRecepcaoEvento.Nenhum).infEvento.cStat);

            var cancelamento = _v200.CTeRecepcaoEventoCancelamento(Evento("cte", "2.00", chave, "110111", 1, Cancelamento(protocolo.nProt)), TipoRecepcaoEvento.Cancelamento);
            Assert.Equal("135", cancelamento.infEvento.cStat);
            // After cancellation, the same query expects 101 instead of the 100 seen at
            // authorization.
            Assert.Equal("101", _v200.CTeConsultaProtocolo(Consulta("2.00", chave)).cStat);
        }

        [Fact]
        public void CTe300_Lote_Recibo_Consulta_Eventos_Cancelamento()
        {
            var chave = Chave("57", Numero());
            var recibo = _v300.CTeRecepcao(Lote("CTe", "3.00", chave));
            Assert.Equal("103", recibo.cStat);
            var retorno = _v300.CTeRetRecepcao(Pedido("consReciCTe", "cte", "3.00", "<nRec>" + recibo.infRec.nRec + "</nRec>"));
            Assert.Equal("104", retorno.cStat);
            var protocolo = Assert.Single(retorno.protCTe);
            Assert.Equal(new[] { "100", chave }, new[] { Texto(protocolo, "cStat"), Texto(protocolo, "chCTe") });
            var nProt = Texto(protocolo, "nProt");

            var consulta = Consulta("3.00", chave);
            // The query is passed by ref, and after the call the string holds the response XML.
            // That is why consulta is rebuilt before each reuse below.
            Assert.Equal(nProt, Texto(_v300.CTeConsultaProtocolo(ref consulta).protCTe, "nProt"));
            Assert.StartsWith("<retConsSitCTe", consulta);

            var cce = _v300.CTeRecepcaoEventoCartaCorrecao(Evento("cte", "3.00", chave, "110110", 1, Correcao), TipoRecepcaoEvento.Nenhum);
            Assert.Equal(new[] { "135", "1" }, new[] { cce.infEvento.cStat, cce.infEvento.nSeqEvento });
            Assert.Equal("135", _v300.CTeRecepcaoEvento(Evento("cte", "3.00", chave, "110110", 2, Correcao), TipoRecepcaoEvento.Nenhum).infEvento.cStat);

            var cancelamento = _v300.CTeRecepcaoEventoCancelamento(Evento("cte", "3.00", chave, "110111", 1, Cancelamento(nProt)), TipoRecepcaoEvento.Cancelamento);
            Assert.Equal("135", cancelamento.infEvento.cStat);
            Assert.NotEmpty(cancelamento.infEvento.nProt);
            consulta = Consulta("3.00", chave);
            Assert.Equal("101", _v300.CTeConsultaProtocolo(ref consulta).cStat);
            // A key that was never submitted expects 217.
            consulta = Consulta("3.00", Chave("57", Numero()));
            Assert.Equal("217", _v300.CTeConsultaProtocolo(ref consulta).cStat);
        }

        [Fact]
        public void CTeOS_AutorizadoNaResposta()
        {
            // Model 67 is used for CT-e OS. Here Lote returns the signed CTeOS itself with no lot
            // envelope, and the answer carries cStat 100 and the protocol directly, with no
            // receipt to poll.
            var chave = Chave("67", Numero());
            var retorno = _v300.CTeOSRecepcao(Lote("CTeOS", "3.00", chave));
            Assert.Equal("100", retorno.cStat);
            Assert.Equal(chave, Texto(retorno.protCTe, "chCTe"));
            Assert.NotEmpty(Texto(retorno.protCTe, "nProt"));
        }

        [Fact]
        public void Inutilizacao()
        {
            // The offset of 1000 keeps this range away from the numbers Numero hands out next, as
            // long as fewer than 1000 more are drawn in the run.
            var inicio = Numero() + 1000;
            var v200 = _v200.CTeInutilizacao(Inutilizar("cte", "2.00", "57", inicio, inicio));
            Assert.Equal("102", v200.infInut.cStat);
            Assert.NotEmpty(v200.infInut.nProt);
            // The 3.00 range starts at inicio + 1, so it doesn't overlap the 2.00 range. nCTIni
            // must echo that start.
            var v300 = _v300.CTeInutilizacao(Inutilizar("cte", "3.00", "57", inicio + 1, inicio + 2));
            Assert.Equal(new[] { "102", (inicio + 1).ToString() }, new[] { v300.infInut.cStat, v300.infInut.nCTIni });
            // Repeating the range already inutilized by the 2.00 call expects 256, which shows
            // that stub state is shared between the two versions.
            Assert.Equal("256", _v300.CTeInutilizacao(Inutilizar("cte", "3.00", "57", inicio, inicio)).infInut.cStat);
        }
    }
}
