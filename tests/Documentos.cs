using System;
using System.Security.Cryptography.X509Certificates;
using DFe.Utils.AssinaturaA3;
using SEFAZ.Servicos.Classes.Utils;

namespace Tests
{
    /// <summary>
    /// Documentos mínimos de NF-e, CT-e e MDF-e, assinados com o certificado de teste. O estado do substituto da
    /// SEFAZ vale para a execução inteira, por isso cada teste usa números de documento próprios (Numero).
    /// </summary>
    public static class Documentos
    {
        public const string Emitente = "11222333000181", Destinatario = "99888777000166";
        public static readonly X509Certificate2 Certificado = CertificadoDigitalA3.ObterCertificado(
            new ConfiguracaoCertificado { Arquivo = Configuracao.ArquivoCertificado, Senha = Configuracao.SenhaCertificado });
        // Longe dos números baixos que os testes do agente usam com o mesmo emitente (e inutilizam).
        private static int _numero = 700000;

        public static int Numero()
        {
            return ++_numero;
        }

        /// <summary>
        /// cUF(2) AAMM(4) CNPJ(14) mod(2) série(3) número(9) tpEmis(1) código(8) DV(1), DV em módulo 11.
        /// </summary>
        public static string Chave(string mod, int numero)
        {
            return ComDigito("351801" + Emitente + mod + "001" + numero.ToString("D9") + "1" + numero.ToString("D8"));
        }

        /// <summary>
        /// Os 43 primeiros dígitos da chave com o dígito verificador (módulo 11, pesos 2 a 9 da direita).
        /// </summary>
        public static string ComDigito(string chave)
        {
            int soma = 0, peso = 2;
            for (var i = chave.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            return chave + (soma % 11 < 2 ? 0 : 11 - soma % 11);
        }

        public static string Ns(string familia)
        {
            return " xmlns=\"http://www.portalfiscal.inf.br/" + familia + "\"";
        }

        public static string Assinar(string xml, string tag)
        {
            return FuncoesXml.AssinarXML(xml, tag, Certificado);
        }

        /// <summary>
        /// Lote com um documento assinado: NFe (enviNFe), CTe (enviCTe), MDFe (enviMDFe) ou CTeOS (o próprio CTeOS).
        /// </summary>
        public static string Lote(string tipo, string versao, string chave, string dest = Destinatario)
        {
            var familia = tipo == "NFe" ? "nfe" : tipo == "MDFe" ? "mdfe" : "cte";
            var inf = tipo == "NFe" ? "infNFe" : tipo == "MDFe" ? "infMDFe" : "infCte";
            var documento = "<" + tipo + Ns(familia) + (tipo == "CTeOS" ? " versao=\"" + versao + "\"" : "") + "><" + inf + " Id=\"" + (tipo == "CTeOS" ? "CTe" : tipo) + chave
                + "\" versao=\"" + versao + "\"><ide><cUF>35</cUF><tpAmb>2</tpAmb><dhEmi>2018-01-10T10:00:00-02:00</dhEmi><tpNF>1</tpNF></ide><emit><CNPJ>" + Emitente
                + "</CNPJ><IE>111222333444</IE><xNome>Emitente de Teste</xNome><UF>SP</UF></emit><dest><CNPJ>" + dest + "</CNPJ></dest><total><vNF>10.00</vNF></total></"
                + inf + "></" + tipo + ">";
            documento = Assinar(documento, inf);
            if (tipo == "CTeOS")
                return documento;
            var lote = "envi" + tipo;
            return "<" + lote + " versao=\"" + versao + "\"" + Ns(familia) + "><idLote>" + Numero() + "</idLote>" + (tipo == "NFe" ? "<indSinc>0</indSinc>" : "")
                + documento + "</" + lote + ">";
        }

        /// <summary>
        /// Pedido simples: raiz com versão, tpAmb e os elementos dados.
        /// </summary>
        public static string Pedido(string raiz, string familia, string versao, string corpo)
        {
            return "<" + raiz + " versao=\"" + versao + "\"" + Ns(familia) + "><tpAmb>2</tpAmb>" + corpo + "</" + raiz + ">";
        }

        /// <summary>
        /// Inutilização assinada (inutNFe, inutCTe) da faixa inicio..fim da série 1.
        /// </summary>
        public static string Inutilizar(string familia, string versao, string mod, int inicio, int fim)
        {
            var n = familia == "nfe" ? "nNF" : "nCT";
            var raiz = familia == "nfe" ? "inutNFe" : "inutCTe";
            return Assinar("<" + raiz + " versao=\"" + versao + "\"" + Ns(familia) + "><infInut Id=\"ID35" + Emitente + mod + "001" + inicio.ToString("D9") + fim.ToString("D9")
                + "\"><tpAmb>2</tpAmb><xServ>INUTILIZAR</xServ><cUF>35</cUF><ano>18</ano><CNPJ>" + Emitente + "</CNPJ><mod>" + mod + "</mod><serie>1</serie><" + n + "Ini>"
                + inicio + "</" + n + "Ini><" + n + "Fin>" + fim + "</" + n + "Fin><xJust>Numeracao pulada por falha</xJust></infInut></" + raiz + ">", "infInut");
        }

        /// <summary>
        /// Evento assinado: eventoCTe/eventoMDFe (familia cte/mdfe, detEvento com versaoEvento) ou envEvento da NF-e.
        /// </summary>
        public static string Evento(string familia, string versao, string chave, string tpEvento, int seq, string detalhe, string autor = Emitente)
        {
            var sufixo = familia == "nfe" ? "NFe" : familia == "cte" ? "CTe" : "MDFe";
            var evento = "<" + (familia == "nfe" ? "evento" : "evento" + sufixo) + " versao=\"" + versao + "\"" + Ns(familia) + "><infEvento Id=\"ID" + tpEvento + chave
                + seq.ToString("D2") + "\"><cOrgao>" + (autor == Emitente ? "35" : "91") + "</cOrgao><tpAmb>2</tpAmb><CNPJ>" + autor + "</CNPJ><ch" + sufixo + ">" + chave
                + "</ch" + sufixo + "><dhEvento>2018-01-10T11:00:00-02:00</dhEvento><tpEvento>" + tpEvento + "</tpEvento><nSeqEvento>" + seq + "</nSeqEvento>"
                + (familia == "nfe" ? "<verEvento>1.00</verEvento><detEvento versao=\"1.00\">" : "<detEvento versaoEvento=\"" + versao + "\">") + detalhe
                + "</detEvento></infEvento></" + (familia == "nfe" ? "evento" : "evento" + sufixo) + ">";
            evento = Assinar(evento, "infEvento");
            return familia == "nfe" ? "<envEvento versao=\"" + versao + "\"" + Ns("nfe") + "><idLote>" + Numero() + "</idLote>" + evento + "</envEvento>" : evento;
        }

        /// <summary>
        /// Texto do primeiro elemento com o nome dado (protocolos guardados como vieram, XmlElement).
        /// </summary>
        public static string Texto(System.Xml.XmlElement elemento, string nome)
        {
            return elemento.GetElementsByTagName(nome)[0].InnerText;
        }

        /// <summary>
        /// Troca o primeiro texto dado depois de assinado: a assinatura deixa de conferir.
        /// </summary>
        public static string Adulterar(string xml, string de, string para)
        {
            var i = xml.IndexOf(de, StringComparison.Ordinal);
            return xml.Substring(0, i) + para + xml.Substring(i + de.Length);
        }
    }
}
