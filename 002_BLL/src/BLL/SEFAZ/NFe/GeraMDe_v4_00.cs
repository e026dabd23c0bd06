/*
 * Turns SEFAZ distribution and manifestation data into MDe records, and MDe records into request
 * XML. GeraDistribuicaoDFe and GeraDistribuicaoDFeDownload build distDFeInt queries for a CNPJ,
 * either by last NSU or by access key. GeraListaMDe takes the parsed reply, gunzips each docZip
 * and uses its schema name to route the XML to one of the Preenche methods, which copy fields into
 * a fresh MDe. GeraEventoMDe builds and signs a recipient manifestation event for an MDe, and
 * GeraProcEventoMDe later joins that sent event with the SEFAZ return into a procEventoNFe
 * document. All members are static and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Ralmevan.Model;
using SEFAZ.Servicos.Classes.Utils;
using System.Security.Cryptography.X509Certificates;
using DFe.Utils.AssinaturaA3;

namespace BLL.SEFAZ.NFe
{
    public class GeraMDe_v4_00
    {
        /// <summary>
        /// Descmpacta o dado recebido em byte[]
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {

            // The input must be a GZip stream, as each docZip payload is. CopyTo drains the
            // decompressor fully into the second MemoryStream, whose ToArray gives the whole
            // inflated payload. Input that is not GZip makes GZipStream throw.
            using (var compressedStream = new MemoryStream(data))
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            using (var resultStream = new MemoryStream())
            {
                zipStream.CopyTo(resultStream);

                return resultStream.ToArray();
            }
        }

        /// <summary>
        /// Preenche o objeto de entidade MDe(Manifesto do Destinatario) com os dados do xml
        /// de retorno do webservice quando recebe o procEventoNFe
        /// </summary>

        public static void PreencheDFeComProcEvento(MDe mde, string xml)
        {
            // The XML is deserialized first. The MDe is written only when the event carries a key
            // and its type code is 110111, in which case it is marked as a cancellation. For any
            // other event type or an empty key, mde keeps what it held, which in GeraListaMDe is a
            // new empty object.
            ProcEventoNFe_v4_00.TProcEvento docProc = FuncoesXml.XmlToObjeto<ProcEventoNFe_v4_00.TProcEvento>(xml);

            if (docProc.evento.infEvento.chNFe != "" && docProc.evento.infEvento.tpEvento == "110111")
            {
                mde.chave_acesso = docProc.evento.infEvento.chNFe;
                // cnpj here comes from the CNPJ/CPF choice element of the event itself, not from
                // the issuer block of a note.
                mde.cnpj = docProc.evento.infEvento.Item;
                mde.n_seq_evento = Convert.ToInt32(docProc.evento.infEvento.nSeqEvento);
                mde.desc_evento = "CANCELAMENTO";
                mde.dh_evento = Convert.ToDateTime(docProc.evento.infEvento.dhEvento);
                mde.x_correcao = "";
                mde.situacao_nfe = SituacaoDocumento.cancelado;
            }
        }

        /// <summary>
        /// Preenche o objeto de entidade MDe(Manifesto do Destinatario) com os dados do xml
        /// de retorno do webservice quando recebe o procNFe
        /// </summary>
        public static void PreencheDFeComProcNFe(MDe mde, string xml)
        {
            // Fills the MDe from a complete note with its protocol: the key and receipt time come
            // from protNFe, and issuer data, series and number come from the note body. Nothing is
            // written when the protocol key is empty.
            ProcNFe_v4_00.TNfeProc docProc = FuncoesXml.XmlToObjeto<ProcNFe_v4_00.TNfeProc>(xml);

            if (docProc.protNFe.infProt.chNFe != "")
            {
                mde.chave_acesso = docProc.protNFe.infProt.chNFe;
                mde.cnpj = docProc.NFe.infNFe.emit.Item;
                mde.razao_social = docProc.NFe.infNFe.emit.xNome;
                mde.ie = docProc.NFe.infNFe.emit.IE;
                mde.serie = docProc.NFe.infNFe.ide.serie;
                mde.numero = docProc.NFe.infNFe.ide.nNF;
                //Se a emissao for maior que 10 campos tem que ser no formato longo
                if (docProc.NFe.infNFe.ide.dhEmi.Length == 25)
                {
                    // A length of exactly 25 matches a full timestamp with offset, such as
                    // yyyy-MM-ddTHH:mm:ss-03:00 (10 + 1 + 8 + 6 characters). Any other length,
                    // including a date-only value, falls back to the protocol's receipt time.
                    mde.dt_emissao = Convert.ToDateTime(docProc.NFe.infNFe.ide.dhEmi);
                }
                else
                {
                    mde.dt_emissao = Convert.ToDateTime(docProc.protNFe.infProt.dhRecbto);
                }

                // Item0 maps to ENTRADA and Item1 to SAIDA; with any other value tp_operacao is
                // left unchanged.
                if (docProc.NFe.infNFe.ide.tpNF == ProcNFe_v4_00.TNFeInfNFeIdeTpNF.Item0)
                {
                    mde.tp_operacao = TpOperacao.ENTRADA;
                }
                else if (docProc.NFe.infNFe.ide.tpNF == ProcNFe_v4_00.TNFeInfNFeIdeTpNF.Item1)
                {
                    mde.tp_operacao = TpOperacao.SAIDA;
                }
                // vNF is written with a dot as decimal separator. Swapping it for a comma makes
                // Convert.ToDecimal, which uses the current culture, parse it under a
                // comma-decimal culture, so "1500.75" becomes "1500,75" and then 1500.75. This
                // relies on the current culture using a comma as its decimal separator.
                mde.vl_total_nfe = Convert.ToDecimal(docProc.NFe.infNFe.total.ICMSTot.vNF.Replace(".", ","));
                mde.dh_recbto = Convert.ToDateTime(docProc.protNFe.infProt.dhRecbto);
                // A document of this kind is recorded as autorizado, with its manifestation
                // starting as NAO_CONFIRMADA. The raw XML and the schema version are kept on the
                // record.
                mde.situacao_nfe = SituacaoDocumento.autorizado;
                mde.situacao_manifesto = SituacaoManifestacao.NAO_CONFIRMADA;
                mde.xml_nfe = xml;
                mde.versao = docProc.versao;
            }
        }


        /// <summary>
        /// Preenche o objeto de entidade MDe(Manifesto do Destinatario) com os dados do xml
        /// de retorno do webservice quando recebe a versao NFe versao 4 procNFe
        /// </summary>
        public static void PreencheDFeComProcNFe_v4_00(MDe mde, string xml)
        {
            // Maps procNFe 4.00 documents with the same field rules as PreencheDFeComProcNFe,
            // including the 25-character emission date check and the dot-to-comma amount
            // conversion.
            ProcNFe_v4_00.TNfeProc docProc = FuncoesXml.XmlToObjeto<ProcNFe_v4_00.TNfeProc>(xml);

            if (docProc.protNFe.infProt.chNFe != "")
            {
                mde.chave_acesso = docProc.protNFe.infProt.chNFe;
                mde.cnpj = docProc.NFe.infNFe.emit.Item;
                mde.razao_social = docProc.NFe.infNFe.emit.xNome;
                mde.ie = docProc.NFe.infNFe.emit.IE;
                mde.serie = docProc.NFe.infNFe.ide.serie;
                mde.numero = docProc.NFe.infNFe.ide.nNF;
                //Se a emissao for maior que 10 campos tem que ser no formato longo
                if (docProc.NFe.infNFe.ide.dhEmi.Length == 25)
                {
                    mde.dt_emissao = Convert.ToDateTime(docProc.NFe.infNFe.ide.dhEmi);
                }
                else
                {
                    mde.dt_emissao = Convert.ToDateTime(docProc.protNFe.infProt.dhRecbto);
                }

                if (docProc.NFe.infNFe.ide.tpNF == ProcNFe_v4_00.TNFeInfNFeIdeTpNF.Item0)
                {
                    mde.tp_operacao = TpOperacao.ENTRADA;
                }
                else if (docProc.NFe.infNFe.ide.tpNF == ProcNFe_v4_00.TNFeInfNFeIdeTpNF.Item1)
                {
                    mde.tp_operacao = TpOperacao.SAIDA;
                }
                mde.vl_total_nfe = Convert.ToDecimal(docProc.NFe.infNFe.total.ICMSTot.vNF.Replace(".", ","));
                mde.dh_recbto = Convert.ToDateTime(docProc.protNFe.infProt.dhRecbto);
                mde.situacao_nfe = SituacaoDocumento.autorizado;
                mde.situacao_manifesto = SituacaoManifestacao.NAO_CONFIRMADA;
                mde.xml_nfe = xml;
                mde.versao = docProc.versao;
            }
        }

        /// <summary>
        /// Preenche o objeto de entidade MDe(Manifesto do Destinatario) com os dados do xml
        /// de retorno do webservice quando recebe o resNFe
        /// </summary>
        public static void PreencheDFeComResNFe(MDe mde, string xml)
        {
            // Nothing is written when the summary's key is empty. Unlike the procNFe mappers, this
            // path sets neither xml_nfe nor versao.
            ResNFe_v1_01.resNFe resumo = FuncoesXml.XmlToObjeto<ResNFe_v1_01.resNFe>(xml);

            if (resumo.chNFe != "")
            {
                mde.chave_acesso = resumo.chNFe;
                mde.cnpj = resumo.Item;
                mde.razao_social = resumo.xNome;
                mde.ie = resumo.IE;
                // A summary has no note body, so series and number are cut from the 44-digit
                // access key. Its layout is state (2), year-month (4), CNPJ (14), model (2),
                // series (3) and number (9), so offset 22 gives the 3-digit series and offset 25
                // the 9-digit number.
                mde.serie = resumo.chNFe.Substring(22, 3);
                mde.numero = resumo.chNFe.Substring(25, 9);
                //Se a emissao for maior que 10 campos tem que ser no formato longo
                if (resumo.dhEmi.Length == 25)
                {
                    // Same rule as the procNFe mapping: only a 25-character dhEmi is used,
                    // otherwise the receipt time stands in.
                    mde.dt_emissao = Convert.ToDateTime(resumo.dhEmi);
                }
                else
                {
                    mde.dt_emissao = Convert.ToDateTime(resumo.dhRecbto);
                }

                if (resumo.tpNF == ResNFe_v1_01.resNFeTpNF.Item0)
                {
                    mde.tp_operacao = TpOperacao.ENTRADA;
                }
                else if (resumo.tpNF == ResNFe_v1_01.resNFeTpNF.Item1)
                {
                    mde.tp_operacao = TpOperacao.SAIDA;
                }
                mde.vl_total_nfe = Convert.ToDecimal(resumo.vNF.Replace(".", ","));
                mde.dh_recbto = Convert.ToDateTime(resumo.dhRecbto);
                // cSitNFe Item0 marks the note autorizado and Item1 marks it denegado; any other
                // value leaves situacao_nfe unchanged.
                if (resumo.cSitNFe == ResNFe_v1_01.resNFeCSitNFe.Item0)
                {
                    mde.situacao_nfe = SituacaoDocumento.autorizado;
                }
                else if (resumo.cSitNFe == ResNFe_v1_01.resNFeCSitNFe.Item1)
                {
                    mde.situacao_nfe = SituacaoDocumento.denegado;
                }
                mde.situacao_manifesto = SituacaoManifestacao.NAO_CONFIRMADA;
            }
        }

        /// <summary>
        /// Gera a lista de notas de um objeto retDistDFeInt
        /// onde possui um array de docZip
        /// </summary>
        public static IList<MDe> GeraListaMDe(RetDistDFeInt_v1_01.retDistDFeInt value)
        {
            // One MDe is added per docZip, in the order received and whatever its schema, so the
            // list length always equals the number of docZip entries.
            IList<MDe> lista = new List<MDe>();
            foreach (RetDistDFeInt_v1_01.retDistDFeIntLoteDistDFeIntDocZip dv in value.loteDistDFeInt.docZip)
            {
                MDe mde = new MDe();
                // Each payload is GZip-compressed; it is inflated and decoded as UTF-8 before its
                // schema name chooses the mapper.
                var texto = Encoding.UTF8.GetString(Decompress(dv.Value));

                // Schema names must match exactly, version included; for example,
                // procNFe_v3.10.xsd and procNFe_v4.00.xsd go to separate mappers.
                if (dv.schema == "resNFe_v1.01.xsd")
                {
                    PreencheDFeComResNFe(mde, texto);
                    mde.ultimo_nsu = dv.NSU;
                }
                else if (dv.schema == "procNFe_v3.10.xsd")
                {
                    PreencheDFeComProcNFe(mde, texto);
                    mde.ultimo_nsu = dv.NSU;
                }
                else if (dv.schema == "procNFe_v4.00.xsd")
                {
                    PreencheDFeComProcNFe_v4_00(mde, texto);
                    mde.ultimo_nsu = dv.NSU;
                }
                else if (dv.schema == "resEvento_v1.01.xsd")
                {
                    // Event summaries are not mapped; the record carries only its NSU.
                    mde.ultimo_nsu = dv.NSU;
                }
                else if (dv.schema == "procEventoNFe_v1.00.xsd")
                {
                    PreencheDFeComProcEvento(mde, texto);
                    mde.ultimo_nsu = dv.NSU;
                }
                // A docZip whose schema matches none of the branches still adds an empty MDe, with
                // no NSU set.
                lista.Add(mde);
            }
            return lista;
        }

        /// <summary>
        /// Gera arquivo xml para solicitar lista de nfes pendentes de download do destinatario informado
        /// </summary>
        public static string GeraDistribuicaoDFe(ConfiguracaoServico config, string cnpj, string ultNSU)
        {
            var versao = Auxiliar.VersaoServicoParaString(ServicoNFe.DistribuicaoDFe, config.VersaoNFeDistribuicaoDFe);

            // The request is fixed at distDFeInt version 1.00 for the configured environment and
            // state, and it identifies the interested party by CNPJ.
            DistDFeInt_v1_01.distDFeInt consulta = new DistDFeInt_v1_01.distDFeInt
            {
                versao = DistDFeInt_v1_01.TVerDistDFe.Item100,
                tpAmb = config.tpAmb,
                cUFAutor = config.cUF,
                ItemElementName = DistDFeInt_v1_01.ItemChoiceType.CNPJ,
                Item = cnpj        
            };

            var distNSU = new DistDFeInt_v1_01.distDFeIntDistNSU();
            // ultNSU must parse as a 32-bit integer. It is zero-padded to 15 digits, so "42"
            // becomes "000000000000042".
            distNSU.ultNSU = string.Format("{0:000000000000000}", Convert.ToInt32(ultNSU));
            // Item1 holds the query choice. A distNSU here asks for the documents after the given
            // NSU, while GeraDistribuicaoDFeDownload puts a consChNFe in the same slot to ask for
            // a single key.
            consulta.Item1 = distNSU;
            
            string pathXml = FuncoesXml.ObjetoToXML(consulta);
            return pathXml;
        }

        /// <summary>
        /// Gera arquivo xml para solicitar o download de uma nfe pela chave
        /// </summary>
        public static string GeraDistribuicaoDFeDownload(ConfiguracaoServico config,  MDe mde)
        {
            var versao = Auxiliar.VersaoServicoParaString(ServicoNFe.DistribuicaoDFe, VersaoServico.Versao100);

            // The request is made in the name of the recipient, mde.cnpj_dest, not the issuer
            // stored in mde.cnpj.
            DistDFeInt_v1_01.distDFeInt consulta = new DistDFeInt_v1_01.distDFeInt
            {
                versao = DistDFeInt_v1_01.TVerDistDFe.Item100,
                tpAmb = config.tpAmb,
                cUFAutor = config.cUF,
                ItemElementName = DistDFeInt_v1_01.ItemChoiceType.CNPJ, 
                Item = mde.cnpj_dest
            };

            var distChave = new DistDFeInt_v1_01.distDFeIntConsChNFe();
            // The access key must already be on the MDe, as the Preenche methods set it.
            distChave.chNFe = mde.chave_acesso;
            consulta.Item1 = distChave;

            string pathXml = FuncoesXml.ObjetoToXML(consulta);
            return pathXml;
        }
        /// <summary>
        /// Gera o arquivo xml para enviar os eventos relacianados a manifestacao do 
        /// destinatario
        /// </summary>
        public static string GeraEventoMDe(ConfiguracaoServico config, MDe mde, string evento, DateTime dhEvento, string xJust)
        {
            // This one configured version is written to the envelope, the event and verEvento
            // alike.
            var versao = Auxiliar.VersaoServicoParaString(ServicoNFe.RecepcaoEvento, config.VersaoRecepcaoEvento);


            EnvConfRecebto_v4_00.TEnvEvento envio = new EnvConfRecebto_v4_00.TEnvEvento();
            // The batch holds exactly one event, with lot id 1 and nSeqEvento 1.
            envio.idLote = "1";
            envio.versao = versao;
            envio.evento = new EnvConfRecebto_v4_00.TEvento[1];

            EnvConfRecebto_v4_00.TEvento e = new EnvConfRecebto_v4_00.TEvento();
            EnvConfRecebto_v4_00.TEventoInfEvento infEvento = new EnvConfRecebto_v4_00.TEventoInfEvento();
            envio.evento[0] = e;
            envio.evento[0].infEvento = infEvento;
            envio.evento[0].versao = versao;


            // The Id is "ID", then the 6-digit event code, the 44-digit key and the 2-digit
            // sequence. For code 210210 it reads ID210210 followed by the key and 01, 54
            // characters in all, and the sequence agrees with nSeqEvento set below.
            envio.evento[0].infEvento.Id = "ID" + evento + mde.chave_acesso + String.Format("{0:00}", 1);

            envio.evento[0].infEvento.cOrgao = EnvConfRecebto_v4_00.TCOrgaoIBGE.Item91;//Ambiente Nacional
            // Producao maps to TAmb Item1, and every other environment maps to Item2.
            if (config.tpAmb == TipoAmbiente.Producao)
            {
                envio.evento[0].infEvento.tpAmb = EnvConfRecebto_v4_00.TAmb.Item1;
            }
            else
            {
                //Homolagação
                envio.evento[0].infEvento.tpAmb = EnvConfRecebto_v4_00.TAmb.Item2;
            }

            envio.evento[0].infEvento.ItemElementName = EnvConfRecebto_v4_00.ItemChoiceType.CNPJ;
            envio.evento[0].infEvento.Item = mde.cnpj_dest;
            envio.evento[0].infEvento.chNFe = mde.chave_acesso;
            // config.fuso is appended to the format pattern itself, not to the formatted result,
            // so its text passes through DateTime formatting.
            envio.evento[0].infEvento.dhEvento = dhEvento.ToString("yyyy-MM-ddTHH:mm:ss" + config.fuso);
            envio.evento[0].infEvento.nSeqEvento = "1";
            envio.evento[0].infEvento.verEvento = versao;
            EnvConfRecebto_v4_00.TEventoInfEventoDetEvento detEvento = new EnvConfRecebto_v4_00.TEventoInfEventoDetEvento();
            envio.evento[0].infEvento.detEvento = detEvento;

            // Only these four codes fill tpEvento and the detEvento fields; any other code leaves
            // them at their defaults. Justification text is sent only for 210240.
            if (evento == "210210") //Ciencia
            {
                envio.evento[0].infEvento.tpEvento = EnvConfRecebto_v4_00.TEventoInfEventoTpEvento.Item210210;
                envio.evento[0].infEvento.detEvento.versao = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoVersao.Item100;
                envio.evento[0].infEvento.detEvento.descEvento = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoDescEvento.Item210210;
            }
            else if (evento == "210200") //Confirmacao da Operacao
            {
                envio.evento[0].infEvento.tpEvento = EnvConfRecebto_v4_00.TEventoInfEventoTpEvento.Item210200;
                envio.evento[0].infEvento.detEvento.versao = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoVersao.Item100;
                envio.evento[0].infEvento.detEvento.descEvento = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoDescEvento.Item210200;
            }
            else if (evento == "210220") //Desconhecimento da Operacao
            {
                envio.evento[0].infEvento.tpEvento = EnvConfRecebto_v4_00.TEventoInfEventoTpEvento.Item210220;
                envio.evento[0].infEvento.detEvento.versao = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoVersao.Item100;
                envio.evento[0].infEvento.detEvento.descEvento = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoDescEvento.Item210220;
            }
            else if (evento == "210240") //Operacao nao Realizada
            {
                envio.evento[0].infEvento.tpEvento = EnvConfRecebto_v4_00.TEventoInfEventoTpEvento.Item210240;
                envio.evento[0].infEvento.detEvento.versao = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoVersao.Item100;
                envio.evento[0].infEvento.detEvento.descEvento = EnvConfRecebto_v4_00.TEventoInfEventoDetEventoDescEvento.Item210240;
                envio.evento[0].infEvento.detEvento.xJust = xJust;
            }

            // Only the single event is serialized and signed, and the signature covers its
            // infEvento element.
            String xml = FuncoesXml.ObjetoToXML(envio.evento[0]);

            X509Certificate2 certificado = CertificadoDigitalA3.ObterCertificado(config.Certificado);

            xml = FuncoesXml.AssinarXML(xml, "infEvento", certificado);

            // Deserializing the signed XML back into the event puts the signature onto the object,
            // so the envelope serialized next carries it.
            envio.evento[0] = FuncoesXml.XmlToObjeto<EnvConfRecebto_v4_00.TEvento>(xml);


            xml = FuncoesXml.ObjetoToXML(envio);


            // The NF-e namespace is added by text replacement on the serialized evento start tag,
            // after signing.
            xml = xml.Replace("<evento", "<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\"");

            return xml;
        }

        /// <summary>
        /// Gerar o arquivo xml do Evento juntamento com o retorno do SEFAZ: procEvetoNFe
        /// </summary>
        public static string GeraProcEventoMDe(string xml, RetEnvEvento_v1_00.TRetEnvEvento retEnvEvento)
        {

            // The incoming XML is read as a v1.00 send envelope, and only its first event is kept
            // and reserialized.
            xml = FuncoesXml.ObjetoToXML(FuncoesXml.XmlToObjeto<EnvConfRecebto_v1_00.TEnvEvento>(xml).evento[0]);

            ProcEventoNFe_v1_00.TProcEvento proc = new ProcEventoNFe_v1_00.TProcEvento();
            // The procEventoNFe version is fixed at 1.00.
            proc.versao = "1.00";
            proc.evento = FuncoesXml.XmlToObjeto<ProcEventoNFe_v1_00.TEvento>(xml);

            // Each return is moved into the procEvento type by an XML round trip and overwrites
            // proc.retEvento. With several entries the last one is kept; with none, retEvento
            // stays unset.
            foreach (var r in retEnvEvento.retEvento)
            {
                String xmlret = FuncoesXml.ObjetoToXML(r);
                proc.retEvento = FuncoesXml.XmlToObjeto<ProcEventoNFe_v1_00.TRetEvento>(xmlret);
            }

            xml = FuncoesXml.ObjetoToXML(proc);

            return xml;
        }
    }
}
