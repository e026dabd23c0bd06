/*
 * Runs the NF-e 3.10 service client against the substitute SEFAZ. The cases cover status,
 * authorization by lot and receipt, protocol query, cancellation, corrections, EPEC, number
 * voiding, taxpayer lookup, and the recipient-side services. Autorizar and Autorizada send a lot
 * and read back its single protocol. Most tests call them first to get an authorized key, then
 * drive events and queries against that key. Each test draws fresh numbers and keys, so results
 * from other tests do not collide with its assertions.
 */
using System.IO;
using System.IO.Compression;
using SEFAZ.Servicos.Classes.Utils;
using SEFAZ.Servicos.Sefaz;
using Xunit;
using static Tests.Documentos;

namespace Tests
{
    /// <summary>
    /// NFeServicos (NF-e 3.10) contra o substituto da SEFAZ.
    /// </summary>
    public class NFeServicosTestes
    {
        public NFeServicosTestes()
        {
            Configuracao.IniciarSefaz();
        }

        /// <summary>
        /// Services use different schema versions: 3.10 for the core NF-e calls, 1.00 for events,
        /// distribution and download, 2.00 for taxpayer lookup and 1.01 for recipient queries. The
        /// versao in each request built below must match.
        /// </summary>
        private readonly NFeServicos _servicos = new NFeServicos(new ConfiguracaoServico
        {
            cUF = Estado.SP, tpAmb = TipoAmbiente.taHomologacao, tpEmis = TipoEmissao.teNormal,
            Certificado = { Arquivo = Configuracao.ArquivoCertificado, Senha = Configuracao.SenhaCertificado },
            VersaoNfeStatusServico = VersaoServico.ve310, VersaoNFeAutorizacao = VersaoServico.ve310, VersaoNFeRetAutorizacao = VersaoServico.ve310,
            VersaoNfeConsultaProtocolo = VersaoServico.ve310, VersaoNfeInutilizacao = VersaoServico.ve310, VersaoRecepcaoEvento = VersaoServico.ve100,
            VersaoNfeConsultaCadastro = VersaoServico.ve200, VersaoNfeConsultaDest = VersaoServico.ve101,
            VersaoNFeDistribuicaoDFe = VersaoServico.ve100, VersaoNfeDownloadNF = VersaoServico.ve100
        });

        /// <summary>
        /// Envia o lote e busca o recibo: o protocolo da NF-e.
        /// </summary>
        private ProcNFe_v4_00.TProtNFeInfProt Autorizar(string lote)
        {
            var recibo = _servicos.NFeAutorizacao(lote);
            Assert.Equal("103", recibo.cStat);
            var retorno = _servicos.NFeRetAutorizacao(Pedido("consReciNFe", "nfe", "3.10", "<nRec>" + recibo.infRec.nRec + "</nRec>"));
            Assert.Equal("104", retorno.cStat);
            // Assert.Single requires exactly one protocol in the lot result. infProt is returned
            // even when the NF-e was rejected, so callers check its cStat themselves.
            return Assert.Single(retorno.protNFe).infProt;
        }

        /// <summary>
        /// Fails the test unless the NF-e was authorized (100) under the same key, then returns the
        /// protocol number that cancellation needs.
        /// </summary>
        private string Autorizada(string chave, string dest = Destinatario)
        {
            var protocolo = Autorizar(Lote("NFe", "3.10", chave, dest));
            Assert.Equal(new[] { "100", chave }, new[] { protocolo.cStat, protocolo.chNFe });
            return protocolo.nProt;
        }

        private RetConsSitNFe_v3_10.TRetConsSitNFe Consultar(string chave)
        {
            return _servicos.NFeConsultaProtocolo(Pedido("consSitNFe", "nfe", "3.10", "<xServ>CONSULTAR</xServ><chNFe>" + chave + "</chNFe>"));
        }

        /// <summary>
        /// O exemplo do README.
        /// </summary>
        [Fact]
        public void StatusServico()
        {
            // Builds its own minimal configuration with only the status service version set, and
            // sends a hand-written consStatServ instead of using the shared helpers.
            var servicos = new NFeServicos(new ConfiguracaoServico
            {
                cUF = Estado.SP,
                tpAmb = TipoAmbiente.taHomologacao,
                Certificado = { Arquivo = Configuracao.ArquivoCertificado, Senha = "1234" },
                VersaoNfeStatusServico = VersaoServico.ve310
            });
            var retorno = servicos.NFeStatusServico("<consStatServ versao=\"3.10\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">"
                + "<tpAmb>2</tpAmb><cUF>35</cUF><xServ>STATUS</xServ></consStatServ>");
            Assert.Equal("107 Serviço em Operação", retorno.cStat + " " + retorno.xMotivo);
        }

        /// <summary>
        /// Os pedidos 4.00 de status e de recibo que BLL.SEFAZ.NFe.GeraConsultaChaveNFe_v4_00 monta são aceitos pela SEFAZ.
        /// </summary>
        [Fact]
        public void GeraConsultaChaveNFe_StatusERecibo()
        {
            // A separate 4.00 configuration is used because the request builders under test read
            // their version and state from it.
            var config = new ConfiguracaoServico
            {
                cUF = Estado.SP, tpAmb = TipoAmbiente.taHomologacao, tpEmis = TipoEmissao.teNormal,
                Certificado = { Arquivo = Configuracao.ArquivoCertificado, Senha = Configuracao.SenhaCertificado },
                VersaoNfeStatusServico = VersaoServico.ve400, VersaoNFeAutorizacao = VersaoServico.ve400,
                VersaoNFeRetAutorizacao = VersaoServico.ve400, VersaoNfeConsultaProtocolo = VersaoServico.ve400
            };
            var servicos = new NFeServicos(config);
            Assert.Equal("107", servicos.NFeStatusServico(BLL.SEFAZ.NFe.GeraConsultaChaveNFe_v4_00.GeraArquivoXmlConsultaStatus(config)).cStat);

            var chave = Chave("55", Numero());
            var recibo = servicos.NFeAutorizacao(Lote("NFe", "4.00", chave));
            // The receipt query is built from the same configuration and the nRec returned by the
            // lot send; the first protocol must be the authorized key.
            var retorno = servicos.NFeRetAutorizacao(BLL.SEFAZ.NFe.GeraConsultaChaveNFe_v4_00.GeraArquivoXmlConsultaRecibo(config, recibo.infRec.nRec));
            Assert.Equal(new[] { "104", "100", chave }, new[] { retorno.cStat, retorno.protNFe[0].infProt.cStat, retorno.protNFe[0].infProt.chNFe });
        }

        [Fact]
        public void Autorizacao_Recibo_Consulta_Cancelamento()
        {
            var chave = Chave("55", Numero());
            // The lot is kept so the same signed NF-e can be sent a second time.
            var lote = Lote("NFe", "3.10", chave);
            var nProt = Autorizada(chave);
            var consulta = Consultar(chave);
            Assert.Equal(new[] { "100", nProt }, new[] { consulta.cStat, consulta.protNFe.infProt.nProt });

            // Resending a key that is already authorized still returns 103 and 104 for the lot,
            // but the protocol carries 204.
            Assert.Equal("204", Autorizar(lote).cStat);

            // Cancellation event 110111 cites the authorization protocol. The lot answers 128 with
            // one event result of 135, and the NF-e then queries as 101.
            var cancelamento = _servicos.NFeRecepcaoEventoCancelamento(Evento("nfe", "1.00", chave, "110111", 1,
                "<descEvento>Cancelamento</descEvento><nProt>" + nProt + "</nProt><xJust>Pedido cancelado pelo cliente</xJust>"), TipoRecepcaoEvento.Cancelamento);
            Assert.Equal("128", cancelamento.cStat);
            var evento = Assert.Single(cancelamento.retEvento).infEvento;
            Assert.Equal(new[] { "135", chave, "110111" }, new[] { evento.cStat, evento.chNFe, evento.tpEvento });
            Assert.NotEmpty(evento.nProt);
            Assert.Equal("101", Consultar(chave).cStat);
        }

        [Fact]
        public void AssinaturaAdulterada_297_ChaveDesconhecida_217()
        {
            var chave = Chave("55", Numero());
            // Replacing the total value after signing makes the signature differ from the content,
            // so the NF-e is rejected with 297 and no protocol number.
            var protocolo = Autorizar(Adulterar(Lote("NFe", "3.10", chave), "<vNF>10.00", "<vNF>99.00"));
            Assert.Equal(new[] { "297", "Rejeição: Assinatura difere do calculado" }, new[] { protocolo.cStat, protocolo.xMotivo });
            Assert.Null(protocolo.nProt);

            // The rejected key was never recorded, so both the protocol query and an event on it
            // answer 217.
            Assert.Equal("217", Consultar(chave).cStat);
            var evento = _servicos.NFeRecepcaoEvento(Evento("nfe", "1.00", chave, "110110", 1, "<descEvento>Carta de Correcao</descEvento><xCorrecao>Peso</xCorrecao>"),
                TipoRecepcaoEvento.Nenhum);
            Assert.Equal("217", evento.retEvento[0].infEvento.cStat);
        }

        [Fact]
        public void Inutilizacao()
        {
            // First the range inicio to inicio+2 is voided (102). The second range starts at
            // inicio+2, which is already voided, so it answers 256. For example, with Numero
            // returning 5, 1005–1007 is voided and then 1007–1008 is refused.
            var inicio = Numero() + 1000;
            var retorno = _servicos.NFeInutilizacao(Inutilizar("nfe", "3.10", "55", inicio, inicio + 2));
            Assert.Equal("102", retorno.infInut.cStat);
            Assert.NotEmpty(retorno.infInut.nProt);
            Assert.Equal("256", _servicos.NFeInutilizacao(Inutilizar("nfe", "3.10", "55", inicio + 2, inicio + 3)).infInut.cStat);
        }

        [Fact]
        public void CartaCorrecao_EEventoGeral()
        {
            var chave = Chave("55", Numero());
            Autorizada(chave);
            var cce = "<descEvento>Carta de Correcao</descEvento><xCorrecao>Peso bruto 12 kg</xCorrecao><xCondUso>Condicoes de uso</xCondUso>";
            var retorno = _servicos.NFeRecepcaoEventoCartaCorrecao(Evento("nfe", "1.00", chave, "110110", 1, cce), TipoRecepcaoEvento.Nenhum);
            Assert.Equal("135", retorno.retEvento[0].infEvento.cStat);

            // The same correction goes through the generic event method with sequence 2, and the
            // result must echo that sequence. Sending sequence 2 again answers 573.
            retorno = _servicos.NFeRecepcaoEvento(Evento("nfe", "1.00", chave, "110110", 2, cce), TipoRecepcaoEvento.Nenhum);
            Assert.Equal(new[] { "135", "2" }, new[] { retorno.retEvento[0].infEvento.cStat, retorno.retEvento[0].infEvento.nSeqEvento });
            Assert.Equal("573", _servicos.NFeRecepcaoEvento(Evento("nfe", "1.00", chave, "110110", 2, cce), TipoRecepcaoEvento.Nenhum).retEvento[0].infEvento.cStat);
        }

        [Fact]
        public void Epec_RegistradoAntesDaNFe()
        {
            // The EPEC event (110140) is sent for a key that was never authorized and expects 136
            // with a protocol number.
            var retorno = _servicos.NFeRecepcaoEventoEpec(Evento("nfe", "1.00", Chave("55", Numero()), "110140", 1,
                "<descEvento>EPEC</descEvento><cOrgaoAutor>35</cOrgaoAutor><tpAutor>1</tpAutor><verAplic>1.0</verAplic>"), TipoRecepcaoEvento.Nenhum);
            Assert.Equal("136", retorno.retEvento[0].infEvento.cStat);
            Assert.NotEmpty(retorno.retEvento[0].infEvento.nProt);
        }

        [Fact]
        public void ConsultaCadastro()
        {
            // An NF-e is authorized first, so the emitter CNPJ has a document recorded before the
            // lookup. The {0} placeholder takes the CNPJ; the unrelated CNPJ answers 259.
            Autorizada(Chave("55", Numero()));
            var consulta = "<ConsCad versao=\"2.00\"" + Ns("nfe") + "><infCons><xServ>CONS-CAD</xServ><UF>SP</UF><CNPJ>{0}</CNPJ></infCons></ConsCad>";
            Assert.Equal("111", _servicos.NFeConsultaCadastro(string.Format(consulta, Emitente)).infCons.cStat);
            Assert.Equal("259", _servicos.NFeConsultaCadastro(string.Format(consulta, "00000000000191")).infCons.cStat);
        }

        [Fact]
        public void Destinatario_Consulta_Distribuicao_Ciencia_Download()
        {
            // The recipient CNPJ is 7 followed by the number padded to 13 digits, for example 42
            // gives 70000000000042. Each run therefore gets a recipient that only this NF-e refers
            // to, which is what the Single assertions depend on.
            var dest = "7" + Numero().ToString("D13");
            var chave = Chave("55", Numero());
            Autorizada(chave, dest);

            var destinadas = _servicos.NFeConsNFeDest(Pedido("consNFeDest", "nfe", "1.01",
                "<xServ>CONSULTAR NFE DEST</xServ><CNPJ>" + dest + "</CNPJ><indNFe>0</indNFe><indEmi>0</indEmi><ultNSU>0</ultNSU>"));
            Assert.Equal("138", destinadas.cStat);
            Assert.Equal(chave, Assert.Single(destinadas.ret).resNFe.chNFe);

            var distribuicao = _servicos.NFeDistribuicaoDFe(Pedido("distDFeInt", "nfe", "1.00",
                "<cUFAutor>35</cUFAutor><CNPJ>" + dest + "</CNPJ><distNSU><ultNSU>000000000000000</ultNSU></distNSU>"));
            // Starting from NSU zero, the one document for this recipient comes back as NSU 1.
            Assert.Equal(new[] { "138", "000000000000001" }, new[] { distribuicao.cStat, distribuicao.ultNSU });
            Assert.Contains(chave, Descompactar(Assert.Single(distribuicao.loteDistDFeInt.docZip).Value));

            // The awareness event (210210) is authored by the recipient CNPJ rather than the
            // emitter and is sent with the embedded recipient-manifestation kind.
            var ciencia = _servicos.MDeRecepcaoEvento(Evento("nfe", "1.00", chave, "210210", 1, "<descEvento>Ciencia da Operacao</descEvento>", dest),
                TipoRecepcaoEvento.ManifestacaodestinatarioEmbebido);
            Assert.Equal("135", ciencia.retEvento[0].infEvento.cStat);

            // Download reuses the distDFeInt request, with consChNFe naming the key instead of an
            // NSU. The single document must be a procNFe carrying the NF-e Id.
            var download = _servicos.NFeDownloadNf(Pedido("distDFeInt", "nfe", "1.00",
                "<cUFAutor>35</cUFAutor><CNPJ>" + dest + "</CNPJ><consChNFe><chNFe>" + chave + "</chNFe></consChNFe>"));
            Assert.Equal("138", download.cStat);
            var documento = Assert.Single(download.loteDistDFeInt.docZip);
            Assert.StartsWith("procNFe", documento.schema);
            Assert.Contains("Id=\"NFe" + chave + "\"", Descompactar(documento.Value));
        }

        /// <summary>
        /// docZip is gzip-compressed. Disposing the reader also closes the GZip and memory streams
        /// beneath it.
        /// </summary>
        private static string Descompactar(byte[] docZip)
        {
            using (var leitor = new StreamReader(new GZipStream(new MemoryStream(docZip), CompressionMode.Decompress)))
                return leitor.ReadToEnd();
        }
    }
}
