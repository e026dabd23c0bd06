// Stand-in for the SEFAZ (tax authority) web services of NF-e, CT-e and MDF-e: an HTTP server on
// localhost that reads the SOAP body, checks what the authority checks and answers from the request
// and from what it was sent before, in the shape the clients read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Stubs
{
    /// <summary>
    /// Servidor que faz as vezes dos web services da SEFAZ. O caminho da URL é ignorado: a operação
    /// sai do elemento raiz do conteúdo do corpo SOAP (nfeDadosMsg, cteDadosMsg, mdfeDadosMsg ou
    /// nfeDistDFeInteresse/nfeDadosMsg). O estado fica em memória.
    /// </summary>
    public static partial class SefazStub
    {
        private const string VerAplic = "SEFAZ-STUB_1.00";

        private static HttpListener _ouvinte;
        private static string _pastaDados;
        private static long _sequencia;

        /// <summary>
        /// Uma família de documentos: o namespace, o nome do elemento (NFe, CTe, MDFe), que também
        /// dá chNFe, protNFe, retConsReciNFe, procEventoNFe..., e o que muda nos textos.
        /// </summary>
        private class Familia
        {
            public string Ns, Sufixo, Nome, Genero, Um, DupEvento, RetEvento;
            public string Chave { get { return "ch" + Sufixo; } }

            public Familia(string ns, string sufixo, string nome, string genero, string um, string dupEvento, string retEvento)
            {
                Ns = "http://www.portalfiscal.inf.br/" + ns;
                Sufixo = sufixo; Nome = nome; Genero = genero; Um = um; DupEvento = dupEvento; RetEvento = retEvento;
            }
        }

        private static readonly Familia NFe = new Familia("nfe", "NFe", "NF-e", "a", "Uma", "573", "retEvento");
        private static readonly Familia CTe = new Familia("cte", "CTe", "CT-e", "o", "Um", "631", "retEventoCTe");
        private static readonly Familia MDFe = new Familia("mdfe", "MDFe", "MDF-e", "o", "Um", "631", "retEventoMDFe");

        /// <summary>
        /// Uma operação: a família, a raiz da resposta, o elemento que guarda cStat quando não é a
        /// raiz, e quem responde.
        /// </summary>
        private class Operacao
        {
            public Familia F;
            public string Ret, Inf;
            public Func<Pedido, string> Tratar;
        }

        private class Pedido
        {
            public Operacao Op;
            public XmlElement Dados;
            public string Versao, TpAmb, CUF;
            public Familia F { get { return Op.F; } }
        }

        private static Operacao Op(Familia f, string ret, string inf, Func<Pedido, string> tratar)
        {
            return new Operacao { F = f, Ret = ret, Inf = inf, Tratar = tratar };
        }

        // Raiz do conteúdo -> operação.
        private static readonly Dictionary<string, Operacao> Operacoes = new Dictionary<string, Operacao>
        {
            { "consStatServ", Op(NFe, "retConsStatServ", null, Status) },
            { "enviNFe", Op(NFe, "retEnviNFe", null, Lote) },
            { "consReciNFe", Op(NFe, "retConsReciNFe", null, Recibo) },
            { "consSitNFe", Op(NFe, "retConsSitNFe", null, Situacao) },
            { "inutNFe", Op(NFe, "retInutNFe", "infInut", Inutilizacao) },
            { "envEvento", Op(NFe, "retEnvEvento", null, LoteEventos) },
            { "ConsCad", Op(NFe, "retConsCad", "infCons", Cadastro) },
            { "consNFeDest", Op(NFe, "retConsNFeDest", null, NFeDestinadas) },
            { "distDFeInt", Op(NFe, "retDistDFeInt", null, Distribuicao) },
            { "consStatServCte", Op(CTe, "retConsStatServCte", null, Status) },
            { "enviCTe", Op(CTe, "retEnviCte", null, Lote) },
            { "CTeOS", Op(CTe, "retCTeOS", null, Lote) },
            { "consReciCTe", Op(CTe, "retConsReciCTe", null, Recibo) },
            { "consSitCTe", Op(CTe, "retConsSitCTe", null, Situacao) },
            { "inutCTe", Op(CTe, "retInutCTe", "infInut", Inutilizacao) },
            { "eventoCTe", Op(CTe, "retEventoCTe", "infEvento", Evento) },
            { "consStatServMDFe", Op(MDFe, "retConsStatServMDFe", null, Status) },
            { "enviMDFe", Op(MDFe, "retEnviMDFe", null, Lote) },
            { "consReciMDFe", Op(MDFe, "retConsReciMDFe", null, Recibo) },
            { "consSitMDFe", Op(MDFe, "retConsSitMDFe", null, Situacao) },
            { "consMDFeNaoEnc", Op(MDFe, "retConsMDFeNaoEnc", null, NaoEncerrados) },
            { "eventoMDFe", Op(MDFe, "retEventoMDFe", "infEvento", Evento) },
        };

        // Textos publicados; {N} é o nome do documento, {a} o gênero, {U} "Um"/"Uma".
        private static readonly Dictionary<string, string> Motivos = new Dictionary<string, string>
        {
            { "100", "Autorizado o uso d{a} {N}" },
            { "101", "Cancelamento de {N} homologado" },
            { "102", "Inutilização de número homologado" },
            { "103", "Lote recebido com sucesso" },
            { "104", "Lote processado" },
            { "106", "Lote não localizado" },
            { "107", "Serviço em Operação" },
            { "128", "Lote de Evento Processado" },
            { "132", "Encerramento de {N} homologado" },
            { "135", "Evento registrado e vinculado a {N}" },
            { "136", "Evento registrado, mas não vinculado a {N}" },
            { "137", "Nenhum documento localizado" },
            { "138", "Documento localizado" },
            { "204", "Rejeição: Duplicidade de {N}" },
            { "206", "Rejeição: {N} já está inutilizad{a} na Base de dados da SEFAZ" },
            { "215", "Rejeição: Falha no schema XML" },
            { "217", "Rejeição: {N} não consta na base de dados da SEFAZ" },
            { "218", "Rejeição: {N} já está cancelad{a} na base de dados da SEFAZ" },
            { "239", "Rejeição: Cabeçalho - Versão do arquivo XML não suportada" },
            { "256", "Rejeição: {U} {N} da faixa já está inutilizad{a} na Base de dados da SEFAZ" },
            { "259", "Rejeição: CNPJ da consulta não cadastrado como contribuinte na UF" },
            { "297", "Rejeição: Assinatura difere do calculado" },
            { "573", "Rejeição: Duplicidade de evento" },
            { "575", "Rejeição: O autor do evento diverge do destinatário d{a} {N}" },
            { "631", "Rejeição: Duplicidade de evento" },
        };

        public static void Iniciar(string prefixo, string pastaDados)
        {
            _pastaDados = pastaDados;
            Directory.CreateDirectory(pastaDados);
            _ouvinte = new HttpListener();
            _ouvinte.Prefixes.Add(string.IsNullOrEmpty(prefixo) ? "http://localhost:8090/" : prefixo);
            _ouvinte.Start();
            var ouvinte = _ouvinte;
            new Thread(() => Escutar(ouvinte)) { IsBackground = true }.Start();
        }

        public static void Parar()
        {
            if (_ouvinte != null)
                _ouvinte.Close();
            _ouvinte = null;
        }

        /// <summary>
        /// Atende um pedido por vez, então o estado não precisa de trava.
        /// </summary>
        private static void Escutar(HttpListener ouvinte)
        {
            while (ouvinte.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = ouvinte.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Atender(contexto);
            }
        }

        private static void Atender(HttpListenerContext contexto)
        {
            string pedido, resposta, operacao = "?";
            using (var leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                pedido = leitor.ReadToEnd();
            try
            {
                resposta = Responder(pedido, ref operacao);
                contexto.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                resposta = Soap("<soap:Fault><soap:Code><soap:Value>soap:Receiver</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"pt\">"
                    + SecurityElement.Escape(ex.Message) + "</soap:Text></soap:Reason></soap:Fault>");
                contexto.Response.StatusCode = 500;
            }
            var bytes = new UTF8Encoding(false).GetBytes(resposta);
            contexto.Response.ContentType = "application/soap+xml; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();

            // One line per call in the data folder: operation and every cStat answered.
            var cStats = Regex.Matches(resposta, "<cStat>(\\d+)</cStat>").Cast<Match>().Select(m => m.Groups[1].Value);
            File.AppendAllText(Path.Combine(_pastaDados, "sefaz.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + operacao + " " + contexto.Response.StatusCode + " cStat " + string.Join(",", cStats) + Environment.NewLine);
        }

        /// <summary>
        /// Lê o envelope, confere o cabeçalho e devolve o envelope da resposta, sem nós de espaço:
        /// o cliente lê LastChild.LastChild.LastChild (um nível mais na distribuição).
        /// </summary>
        private static string Responder(string soap, ref string operacao)
        {
            var envelope = new XmlDocument { PreserveWhitespace = true };
            envelope.LoadXml(soap);
            var involucro = Filho(Filho(envelope.DocumentElement, "Body"), null);
            var dados = Filho(involucro, null);
            if (dados.LocalName == "nfeDadosMsg")
                dados = Filho(dados, null);
            var cabecalho = Filho(Filho(envelope.DocumentElement, "Header"), null);

            operacao = dados.LocalName;
            Operacao op;
            if (!Operacoes.TryGetValue(dados.LocalName, out op))
                throw new Exception("Operação não atendida: " + dados.LocalName);
            var p = new Pedido { Op = op, Dados = dados, Versao = dados.GetAttribute("versao") };
            p.TpAmb = V(dados, "tpAmb") ?? "2";
            p.CUF = V(dados, "cUF") ?? V(cabecalho, "cUF") ?? Uf(V(dados, op.F.Chave)) ?? "91";

            var retorno = cabecalho != null && V(cabecalho, "versaoDados") != p.Versao ? Rejeicao(p, "239") : op.Tratar(p);

            if (involucro.LocalName == "nfeDistDFeInteresse")
                return Soap("<nfeDistDFeInteresseResponse xmlns=\"" + involucro.NamespaceURI + "\"><nfeDistDFeInteresseResult>"
                    + retorno + "</nfeDistDFeInteresseResult></nfeDistDFeInteresseResponse>");
            var resultado = involucro.LocalName.Replace("DadosMsg", "ResultMsg");
            return Soap("<" + resultado + " xmlns=\"" + involucro.NamespaceURI + "\">" + retorno + "</" + resultado + ">");
        }

        private static string Soap(string corpo)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body>"
                + corpo + "</soap:Body></soap:Envelope>";
        }

        /// <summary>
        /// O documento de resposta, com a versão do pedido e o namespace da família.
        /// </summary>
        private static string Ret(Pedido p, string raiz, string corpo)
        {
            return "<" + raiz + " versao=\"" + p.Versao + "\" xmlns=\"" + p.F.Ns + "\">" + corpo + "</" + raiz + ">";
        }

        /// <summary>
        /// Resposta de rejeição do pedido inteiro, no elemento onde a operação devolve cStat.
        /// </summary>
        private static string Rejeicao(Pedido p, string cStat)
        {
            var corpo = E("tpAmb", p.TpAmb) + E("verAplic", VerAplic) + E("cStat", cStat) + E("xMotivo", Motivo(p.F, cStat));
            return Ret(p, p.Op.Ret, p.Op.Inf == null ? corpo : "<" + p.Op.Inf + ">" + corpo + "</" + p.Op.Inf + ">");
        }

        private static string Motivo(Familia f, string cStat)
        {
            return Motivos[cStat].Replace("{N}", f.Nome).Replace("{a}", f.Genero).Replace("{U}", f.Um);
        }

        /// <summary>
        /// Confere a assinatura do documento com o certificado que vem dentro dela: null quando
        /// confere, 297 quando difere, 215 quando falta.
        /// </summary>
        private static string Assinatura(XmlElement documento)
        {
            var assinatura = Filho(documento, "Signature");
            if (assinatura == null)
                return "215";
            try
            {
                var signedXml = new SignedXml(documento.OwnerDocument);
                signedXml.LoadXml(assinatura);
                var certificado = new X509Certificate2(Convert.FromBase64String(V(assinatura, "X509Certificate")));
                return signedXml.CheckSignature(certificado, true) ? null : "297";
            }
            catch (Exception)
            {
                return "297";
            }
        }

        /// <summary>
        /// Copia o elemento para um documento só dele, como foi assinado, fora do envelope.
        /// </summary>
        private static XmlElement Isolar(XmlElement elemento)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(elemento.OuterXml);
            return documento.DocumentElement;
        }

        private static XmlElement Filho(XmlNode pai, string nome)
        {
            return pai == null ? null : pai.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => nome == null || e.LocalName == nome);
        }

        private static List<XmlElement> Filhos(XmlNode pai, string nome)
        {
            return pai.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == nome).ToList();
        }

        /// <summary>
        /// Texto do primeiro descendente com o nome dado, ou null.
        /// </summary>
        private static string V(XmlNode no, string nome)
        {
            var achado = no == null ? null : no.SelectSingleNode(".//*[local-name()='" + nome + "']");
            return achado == null ? null : achado.InnerText;
        }

        private static string E(string nome, string valor)
        {
            return valor == null ? "" : "<" + nome + ">" + SecurityElement.Escape(valor) + "</" + nome + ">";
        }

        private static string Uf(string chave)
        {
            return chave != null && chave.Length >= 2 ? chave.Substring(0, 2) : null;
        }

        private static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Número de protocolo ou de recibo, 15 dígitos: 1, a UF, o ano e a sequência.
        /// </summary>
        private static string Numero(string cUF)
        {
            return "1" + (cUF ?? "91").PadLeft(2, '0') + DateTime.Now.ToString("yy") + (++_sequencia).ToString("D10");
        }
    }
}
