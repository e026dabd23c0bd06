using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SEFAZ.Servicos.Classes.Utils
{
    /// <summary>
    /// Serialização das classes dos esquemas e assinatura dos documentos.
    /// </summary>
    public static class FuncoesXml
    {
        /// <summary>
        /// Serializa pelo tipo real do objeto, sem declaração XML e sem os prefixos xsi/xsd.
        /// </summary>
        public static string ObjetoToXML<T>(T obj)
        {
            var serializador = new XmlSerializer(obj.GetType());
            var namespaces = new XmlSerializerNamespaces();
            // O namespace da raiz vai como padrão (xmlns="..."): com ("", "") o serializador põe o prefixo q1:.
            var raiz = (XmlRootAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(XmlRootAttribute));
            var tipo = (XmlTypeAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(XmlTypeAttribute));
            namespaces.Add("", raiz?.Namespace ?? tipo?.Namespace ?? "");
            var configuracao = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
            using (var texto = new StringWriter())
            {
                using (var escritor = XmlWriter.Create(texto, configuracao))
                {
                    serializador.Serialize(escritor, obj, namespaces);
                }
                return texto.ToString();
            }
        }

        public static string ObjetoToXMLMDFe<T>(T obj)
        {
            return ObjetoToXML(obj);
        }

        public static T XmlToObjeto<T>(string xml)
        {
            var serializador = new XmlSerializer(typeof(T));
            using (var leitor = new StringReader(xml))
            {
                return (T)serializador.Deserialize(leitor);
            }
        }

        public static T ArquivoXmlParaClasse<T>(string arquivo)
        {
            var serializador = new XmlSerializer(typeof(T));
            using (var leitor = new StreamReader(arquivo))
            {
                return (T)serializador.Deserialize(leitor);
            }
        }

        /// <summary>
        /// Assina o primeiro elemento com a tag informada pelo seu atributo Id (enveloped + C14N, RSA-SHA1/SHA1)
        /// e devolve o documento inteiro com a assinatura ao lado do elemento.
        /// </summary>
        public static string AssinarXML(string xml, string tagName, X509Certificate2 certificado)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(xml);

            var elemento = (XmlElement)documento.GetElementsByTagName(tagName)[0];
            if (elemento == null)
                throw new Exception("A tag " + tagName + " não foi encontrada no XML a assinar.");

            var referencia = new Reference("#" + elemento.GetAttribute("Id"));
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());
            referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;

            var assinatura = new SignedXml(documento) { SigningKey = certificado.PrivateKey };
            assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            assinatura.AddReference(referencia);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            assinatura.KeyInfo = keyInfo;
            assinatura.ComputeSignature();

            elemento.ParentNode.AppendChild(documento.ImportNode(assinatura.GetXml(), true));
            return documento.OuterXml;
        }
    }
}
