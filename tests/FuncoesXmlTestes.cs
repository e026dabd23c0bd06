/*
 * Checks two XML helpers. One turns a consultation object into XML with no declaration and no
 * xsi/xsd namespace attributes, and reading that XML back keeps the access key. The other signs
 * the infNFe element with a certificate, and SignedXml must accept the signature as produced and
 * reject it once the signed content changes.
 */
using System.Security.Cryptography.Xml;
using System.Xml;
using DFe.Utils.AssinaturaA3;
using SEFAZ.Servicos.Classes.Utils;
using Xunit;

namespace Tests
{
    public class FuncoesXmlTestes
    {
        [Fact]
        public void Serializacao_SemDeclaracaoNemXsi_IdaEVolta()
        {
            var consulta = new ConsSitNFe_v3_10.TConsSitNFe { chNFe = "35180111222333000181550010000000011000000010" };
            string xml = FuncoesXml.ObjetoToXML(consulta);

            Assert.StartsWith("<consSitNFe", xml);
            Assert.DoesNotContain("<?xml", xml);
            Assert.DoesNotContain("xmlns:xsi", xml);
            Assert.DoesNotContain("xmlns:xsd", xml);
            Assert.Equal(consulta.chNFe, FuncoesXml.XmlToObjeto<ConsSitNFe_v3_10.TConsSitNFe>(xml).chNFe);
        }

        [Fact]
        public void Assinatura_VerificadaPorSignedXml()
        {
            var certificado = CertificadoDigitalA3.ObterCertificado(new ConfiguracaoCertificado
            {
                Arquivo = Configuracao.ArquivoCertificado,
                Senha = Configuracao.SenhaCertificado
            });
            string xml = "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe Id=\"NFe3518\" versao=\"4.00\"><nNF>1</nNF></infNFe></NFe>";

            // Whitespace is kept so the loaded nodes match what was signed; canonicalization
            // includes whitespace text nodes, so dropping them could change the digest.
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(FuncoesXml.AssinarXML(xml, "infNFe", certificado));
            // The Signature element is found in the XML-DSig namespace; its parent being NFe shows
            // it is added beside infNFe, not inside the signed element.
            var elemento = (XmlElement)documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            Assert.Equal("NFe", elemento.ParentNode.LocalName);

            var assinatura = new SignedXml(documento);
            assinatura.LoadXml(elemento);
            // Passing true checks only the cryptographic signature against the certificate's key
            // and skips building the certificate chain.
            Assert.True(assinatura.CheckSignature(certificado, true));

            // After nNF goes from 1 to 2, the referenced infNFe no longer matches its stored
            // digest. A fresh SignedXml reloads the same Signature node, which still belongs to
            // the changed document, so the check must now fail.
            documento.GetElementsByTagName("nNF")[0].InnerText = "2";
            assinatura = new SignedXml(documento);
            assinatura.LoadXml(elemento);
            Assert.False(assinatura.CheckSignature(certificado, true));
        }
    }
}
