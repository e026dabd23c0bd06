using SEFAZ.Servicos.Classes.Utils;
using System;
using System.Xml;
using Cert;
using Cert.Model;
using SEFAZ.Servicos.Sefaz;
using static BLL.SEFAZ.SefazComum;

namespace BLL.SEFAZ.MDFe
{
    public class SefazMDFe_v3_00
    {
        private static string Assinar(string xml, string tag)
        {
            var certificado = global::DFe.Utils.AssinaturaA3.CertificadoDigitalA3.ObterCertificado(Configuracoes.CfgServicoMDFe.Certificado);
            return FuncoesXml.AssinarXML(xml, tag, certificado);
        }

        /// <summary>
        /// Signs the event on its infEvento and returns the access key it refers to.
        /// </summary>
        private static string AssinarEvento(string xml, out string chave)
        {
            var xmlAssinado = Assinar(xml, "infEvento");
            chave = FuncoesXml.XmlToObjeto<EventoMDFe_v3_00.TEvento>(xmlAssinado).infEvento.chMDFe;
            return xmlAssinado;
        }

        /// <summary>
        /// The processed manifest (mdfeProc): the MDFe element of the signed lot with the protocol.
        /// </summary>
        private static string GeraProc(string xmlAssinado, XmlElement protMDFe)
        {
            var xml = new XmlDocument() { PreserveWhitespace = true };
            xml.LoadXml(xmlAssinado);
            var mdfe = xml.GetElementsByTagName("MDFe")[0].OuterXml;
            // GeraProcMDFe_v3_00 reads the protocol under the schema class's own root name.
            var prot = protMDFe.OuterXml.Replace("<protMDFe", "<TProtMDFe").Replace("</protMDFe>", "</TProtMDFe>");
            return GeraProcMDFe_v3_00.GeraArquivoProcMDFe(mdfe, protMDFe.GetAttribute("versao"), Campo(protMDFe, "nProt"), prot);
        }

        #region MDFe
        private static Retorno ProcessarMDFe(XML XML)
        {
            // The whole lot is signed on its infMDFe and sent as it is.
            var xmlAssinado = Assinar(XML.xml, "infMDFe");
            var mdfeServicos = new MDFeServicos_v3_00(Configuracoes.CfgServicoMDFe, true);
            var retorno = new Retorno();

            var retornoLote = mdfeServicos.MDFeRecepcao(xmlAssinado);
            // 103: lot received; anything else is passed back unchanged.
            if (retornoLote.cStat != "103")
            {
                retorno.cStat = retornoLote.cStat;
                retorno.xMotivo = retornoLote.xMotivo;
                return retorno;
            }

            // The receipt is queried until the lot leaves 105 (still being processed), at most
            // five times, three seconds apart.
            var consultaRecibo = GeraConsultaProtocoloMDFe_v3_00.GeraArquivoXmlConsultaProtocoloMDFe(retornoLote.infRec.nRec, Configuracoes.CfgServicoMDFe);
            RetConsReciMDFe_v3_00.TRetConsReciMDFe retornoRecibo;
            var tentativas = 0;
            do
            {
                System.Threading.Thread.Sleep(3000);
                retornoRecibo = mdfeServicos.MDFeRetRecepcao(consultaRecibo);
            }
            while (retornoRecibo.cStat == "105" && ++tentativas < 5);

            // 104: lot processed, with the protocol of the single manifest of the lot.
            if (retornoRecibo.cStat != "104" || retornoRecibo.protMDFe == null)
            {
                retorno.cStat = retornoRecibo.cStat;
                retorno.xMotivo = retornoRecibo.xMotivo;
                return retorno;
            }

            return RegistraProtocolo(xmlAssinado, retornoRecibo.protMDFe, retornoLote.infRec.nRec);
        }

        /// <summary>
        /// The protocol recorded as SefazComum.RegistraProtocolo does, with the mdfeProc built from
        /// the signed lot.
        /// </summary>
        private static Retorno RegistraProtocolo(string xmlAssinado, XmlElement protMDFe, string recibo)
        {
            return SefazComum.RegistraProtocolo(protMDFe, "chMDFe", recibo, () => GeraProc(xmlAssinado, protMDFe));
        }

        private static Retorno CancelarMDFe(XML XML, string xJust, string data)
        {
            string chave;
            var xmlAssinado = AssinarEvento(XML.xml, out chave);
            var mdfeServicos = new MDFeServicos_v3_00(Configuracoes.CfgServicoMDFe, true);
            var retornoEvento = mdfeServicos.MDFeRecepcaoEventoCancelamento(xmlAssinado, TipoRecepcaoEvento.Cancelamento);

            // As for the NF-e: once the event is registered (135) the manifest is queried by key
            // after three seconds, and the query records the cancellation and gives the result.
            if (retornoEvento.infEvento.cStat == "135")
            {
                System.Threading.Thread.Sleep(3000);
                return ConsultarChaveMDFe(chave, xJust, data, null);
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        /// <summary>
        /// 100 rebuilds the mdfeProc from xmlenvio (signed again) and the reply's protMDFe; 101
        /// records the cancellation found among the reply's events (situation code 3) and 132 the
        /// closing (6).
        /// </summary>
        private static Retorno ConsultarChaveMDFe(string chave, string xJust, string data, string xmlenvio)
        {
            var xmlRetorno = GeraConsultaChaveMDFe_v3_00.GeraArquivoXmlConsultaChave(chave, Configuracoes.CfgServicoMDFe);
            var mdfeServicos = new MDFeServicos_v3_00(Configuracoes.CfgServicoMDFe, true);
            // The reply text comes back through the ref argument.
            var retornoConsulta = mdfeServicos.MDFeConsultaProtocolo(ref xmlRetorno);
            var retorno = new Retorno() { cStat = retornoConsulta.cStat, xMotivo = retornoConsulta.xMotivo };

            var xml = new XmlDocument() { PreserveWhitespace = true };
            xml.LoadXml(xmlRetorno);
            if (retorno.cStat == "100" && xmlenvio != null)
            {
                return RegistraProtocolo(Assinar(xmlenvio, "infMDFe"), (XmlElement)xml.GetElementsByTagName("protMDFe")[0], "");
            }
            else if (retorno.cStat == "101")
            {
                RegistraCancelamento(xml, "MDFe", chave, xJust, data);
            }
            else if (retorno.cStat == "132")
            {
                AtualizaSituacaoDocumento(new Documento() { cd_situacao = 6, chave = chave });
            }
            return retorno;
        }

        private static Retorno EncerrarMDFe(string xml)
        {
            string chave;
            var xmlAssinado = AssinarEvento(xml, out chave);
            var mdfeServicos = new MDFeServicos_v3_00(Configuracoes.CfgServicoMDFe, true);
            var retornoEvento = mdfeServicos.MDFeRecepcaoEventoEncerramento(xmlAssinado, TipoRecepcaoEvento.Nenhum);

            // 135: the closing is registered and the ERP records situation code 6.
            if (retornoEvento.infEvento.cStat == "135")
            {
                AtualizaSituacaoDocumento(new Documento() { cd_situacao = 6, chave = chave });
            }
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        private static Retorno IncluirCondutorMDFe(XML XML)
        {
            string chave;
            var xmlAssinado = AssinarEvento(XML.xml, out chave);
            var mdfeServicos = new MDFeServicos_v3_00(Configuracoes.CfgServicoMDFe, true);
            var retornoEvento = mdfeServicos.MDFeRecepcaoEventoIncCondutor(xmlAssinado, TipoRecepcaoEvento.Nenhum);
            return new Retorno() { cStat = retornoEvento.infEvento.cStat, xMotivo = retornoEvento.infEvento.xMotivo };
        }

        /// <summary>
        /// Sends the query of manifests not yet closed (consMDFeNaoEnc, not signed) as it came.
        /// </summary>
        private static Retorno ConsultaNaoEncerrados(string xml)
        {
            var mdfeServicos = new MDFeServicos_v3_00(Configuracoes.CfgServicoMDFe, true);
            var retornoConsulta = mdfeServicos.MDFeConsultaNaoEncerrados(xml);
            return new Retorno() { cStat = retornoConsulta.cStat, xMotivo = retornoConsulta.xMotivo };
        }
        #endregion

        #region PROPRIEDADES PUBLICAS
        public static Retorno Processar(XML XML)
        {
            return Executar(() => ProcessarMDFe(XML));
        }
        public static Retorno Cancelar(XML XML, string xJust, string data)
        {
            return Executar(() => CancelarMDFe(XML, xJust, data));
        }
        public static Retorno Consultar(string chave, string xml)
        {
            return Executar(() => ConsultarChaveMDFe(chave, null, null, xml));
        }
        public static Retorno Encerrar(string xml, string xJust, string data)
        {
            return Executar(() => EncerrarMDFe(xml));
        }
        public static Retorno IncluirCondutor(XML dados, string cpf, string condutor, int id)
        {
            return Executar(() => IncluirCondutorMDFe(dados));
        }
        public static Retorno ConsultEncMDFe(string xml, string data)
        {
            return Executar(() => ConsultaNaoEncerrados(xml));
        }
        #endregion
    }
}
