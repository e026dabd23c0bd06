using SEFAZ.Servicos.Classes.Utils;
using System;
using System.Xml;
using Cert;
using Cert.Model;
using SEFAZ.Servicos.Sefaz;
using static BLL.SEFAZ.SefazComum;

namespace BLL.SEFAZ.CTe
{
    public class SefazCTe_v3_00
    {
        private static string Assinar(string xml, string tag)
        {
            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(Configuracoes.CfgServicoCTe.Certificado);
            return FuncoesXml.AssinarXML(xml, tag, certificado);
        }

        #region CTe
        private static Retorno ProcessarCTe(XML XML)
        {
            // The whole lot (or the CTeOS document) is signed on its infCte and sent as it is.
            var xmlAssinado = Assinar(XML.xml, "infCte");
            var cteServicos = new CTeServicos_v3_00(Configuracoes.CfgServicoCTe, true);
            var retorno = new Retorno();

            // A CT-e OS is not sent in a lot: its reception is synchronous and the reply already
            // carries the protocol.
            if (xmlAssinado.Contains("<CTeOS"))
            {
                var retornoOS = cteServicos.CTeOSRecepcao(xmlAssinado);
                if (retornoOS.protCTe != null)
                {
                    return RegistraProtocolo(xmlAssinado, retornoOS.protCTe, "");
                }
                retorno.cStat = retornoOS.cStat;
                retorno.xMotivo = retornoOS.xMotivo;
                return retorno;
            }

            var retornoLote = cteServicos.CTeRecepcao(xmlAssinado);
            // 103: lot received; anything else is passed back unchanged.
            if (retornoLote.cStat != "103")
            {
                retorno.cStat = retornoLote.cStat;
                retorno.xMotivo = retornoLote.xMotivo;
                return retorno;
            }

            // The receipt is queried until the lot leaves 105 (still being processed), at most
            // five times, three seconds apart.
            var consultaRecibo = GeraConsultaCTe_v3_00.GeraArquivoXmlConsultaRecibo(retornoLote.infRec.nRec, Configuracoes.CfgServicoCTe);
            RetConsReciCTe_v3_00.TRetConsReciCTe retornoRecibo;
            var tentativas = 0;
            do
            {
                System.Threading.Thread.Sleep(3000);
                retornoRecibo = cteServicos.CTeRetRecepcao(consultaRecibo);
            }
            while (retornoRecibo.cStat == "105" && ++tentativas < 5);

            // 104: lot processed, with one protCTe for the single CT-e of the lot.
            if (retornoRecibo.cStat == "104" && retornoRecibo.protCTe != null && retornoRecibo.protCTe.Length > 0)
            {
                return RegistraProtocolo(xmlAssinado, retornoRecibo.protCTe[0], retornoLote.infRec.nRec);
            }
            retorno.cStat = retornoRecibo.cStat;
            retorno.xMotivo = retornoRecibo.xMotivo;
            return retorno;
        }

        /// <summary>
        /// The protocol recorded as SefazComum.RegistraProtocolo does, with the cteProc built from the
        /// signed CT-e.
        /// </summary>
        private static Retorno RegistraProtocolo(string xmlAssinado, XmlElement protCTe, string recibo)
        {
            return SefazComum.RegistraProtocolo(protCTe, "chCTe", recibo, () => GeraProcCTe_v3_00.GeraArquivoProcCTe(xmlAssinado, protCTe.GetAttribute("versao"), protCTe.OuterXml));
        }

        private static Retorno CancelarCTe(XML XML, string xJust, string data)
        {
            var xmlAssinado = Assinar(XML.xml, "infEvento");
            var cteServicos = new CTeServicos_v3_00(Configuracoes.CfgServicoCTe, true);
            var retornoEvento = cteServicos.CTeRecepcaoEventoCancelamento(xmlAssinado, TipoRecepcaoEvento.Cancelamento);

            // As for the NF-e: once the event is registered (135) the CT-e is queried by key after
            // three seconds, and the query records the cancellation and gives the result.
            if (retornoEvento.infEvento.cStat == "135")
            {
                System.Threading.Thread.Sleep(3000);
                return ConsultarChaveCTe(FuncoesXml.XmlToObjeto<EventoCTe_v3_00.TEvento>(xmlAssinado).infEvento.chCTe, xJust, data, null);
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        private static Retorno InutilizarCTe(XML XML, string xJust, string data, int id)
        {
            var xmlAssinado = Assinar(XML.xml, "infInut");
            var cteServicos = new CTeServicos_v3_00(Configuracoes.CfgServicoCTe, true);
            var retornoInut = cteServicos.CTeInutilizacao(xmlAssinado);

            // As for the NF-e, 102 and 256 are both recorded as a voided range (situation code 4).
            if (retornoInut.infInut.cStat == "102" || retornoInut.infInut.cStat == "256")
            {
                var documento = new Documento();
                documento.versao = retornoInut.versao;
                documento.tp_amb = retornoInut.infInut.tpAmb;
                documento.c_stat = retornoInut.infInut.cStat;
                documento.protocolo = retornoInut.infInut.nProt ?? "999999999999999";
                documento.cd_situacao = 4;
                documento.justificativa_cancelamento = xJust;
                documento.data_cancelamento = data;
                documento.id = id;
                documento.xml = GeraProcCTe_v3_00.GeraArquivoProc("procInutCTe", retornoInut.versao, xmlAssinado + FuncoesXml.ObjetoToXML(retornoInut));
                AtualizaDadosSEFAZInutilizar(documento);
            }
            return new Retorno() { cStat = retornoInut.infInut.cStat, xMotivo = retornoInut.infInut.xMotivo };
        }

        /// <summary>
        /// Queries the CT-e by key. 100 rebuilds the cteProc from xmlenvio (signed again) and the
        /// reply's protCTe; 101 records the cancellation found among the reply's events.
        /// </summary>
        private static Retorno ConsultarChaveCTe(string chave, string xJust, string data, string xmlenvio)
        {
            var xml = ConsultaSituacao(chave);
            var retorno = new Retorno() { cStat = xml.DocumentElement["cStat"].InnerText, xMotivo = xml.DocumentElement["xMotivo"].InnerText };
            if (retorno.cStat == "100" && xmlenvio != null)
            {
                return RegistraProtocolo(Assinar(xmlenvio, "infCte"), (XmlElement)xml.GetElementsByTagName("protCTe")[0], "");
            }
            else if (retorno.cStat == "101")
            {
                RegistraCancelamento(xml, "CTe", chave, xJust, data);
            }
            return retorno;
        }

        /// <summary>
        /// The situation reply as a document; its text comes back through the ref argument.
        /// </summary>
        private static XmlDocument ConsultaSituacao(string chave)
        {
            var xmlRetorno = GeraConsultaCTe_v3_00.GeraArquivoXmlConsultaChave(chave, Configuracoes.CfgServicoCTe);
            var cteServicos = new CTeServicos_v3_00(Configuracoes.CfgServicoCTe, true);
            cteServicos.CTeConsultaProtocolo(ref xmlRetorno);
            var xml = new XmlDocument() { PreserveWhitespace = true };
            xml.LoadXml(xmlRetorno);
            return xml;
        }

        private static Retorno CartaCorrecao(string xml, CartaCorrecao cce)
        {
            var xmlAssinado = Assinar(xml, "infEvento");
            var cteServicos = new CTeServicos_v3_00(Configuracoes.CfgServicoCTe, true);
            var retornoEvento = cteServicos.CTeRecepcaoEventoCartaCorrecao(xmlAssinado, TipoRecepcaoEvento.Nenhum);

            // 135: the letter goes to the ERP with its protocol and sequence number; its
            // procEventoCTe is taken from the CT-e query, as for the cancellation.
            if (retornoEvento.infEvento.cStat == "135")
            {
                cce.protocolo_cce = retornoEvento.infEvento.nProt;
                cce.num_seq_evento = retornoEvento.infEvento.nSeqEvento;
                System.Threading.Thread.Sleep(3000);
                var procEvento = ProcEvento(ConsultaSituacao(FuncoesXml.XmlToObjeto<EventoCTe_v3_00.TEvento>(xmlAssinado).infEvento.chCTe), "CTe", "110110", cce.protocolo_cce);
                cce.xml = procEvento == null ? null : procEvento.OuterXml;
                AtualizaDadosSEFAZCartaCorrecao(cce);
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }
        #endregion

        #region PROPRIEDADES PUBLICAS
        public static Retorno Processar(XML XML)
        {
            return Executar(() => ProcessarCTe(XML));
        }
        public static Retorno Cancelar(XML XML, string xJust, string data)
        {
            return Executar(() => CancelarCTe(XML, xJust, data));
        }
        public static Retorno Inutilizar(XML XML, string xJust, string data, int id)
        {
            return Executar(() => InutilizarCTe(XML, xJust, data, id));
        }
        public static Retorno Consultar(string chave, string xml)
        {
            return Executar(() => ConsultarChaveCTe(chave, null, null, xml));
        }
        public static Retorno Correcao(string xml, CartaCorrecao cce)
        {
            return Executar(() => CartaCorrecao(xml, cce));
        }
        #endregion
    }
}
