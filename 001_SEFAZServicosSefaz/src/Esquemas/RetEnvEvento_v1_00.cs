using System.Xml.Serialization;

namespace RetEnvEvento_v1_00
{
    /// <summary>
    /// Retorno do lote de eventos (retEnvEvento): situação do lote e um retEvento por evento.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retEnvEvento", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetEnvEvento
    {
        public string cStat { get; set; }
        public string xMotivo { get; set; }

        [XmlElement("retEvento")]
        public TRetEvento[] retEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    /// <summary>
    /// Retorno de um evento. Sem XmlRoot: serializado sozinho a raiz é TRetEvento (quem usa troca
    /// por retEvento). É lido e gravado de novo no procEventoNFe, por isso guarda todos os
    /// elementos do documento, a assinatura inclusive.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEvento
    {
        public TRetEventoInfEvento infEvento { get; set; }

        [XmlElement(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public SignatureType Signature { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEventoInfEvento
    {
        public string tpAmb { get; set; }
        public string verAplic { get; set; }
        public string cOrgao { get; set; }
        public string cStat { get; set; }
        public string xMotivo { get; set; }
        public string chNFe { get; set; }
        public string tpEvento { get; set; }
        public string xEvento { get; set; }
        public string nSeqEvento { get; set; }
        public string cOrgaoAutor { get; set; }
        public string CNPJDest { get; set; }
        public string CPFDest { get; set; }
        public string emailDest { get; set; }
        public string dhRegEvento { get; set; }
        public string nProt { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }

    /// <summary>
    /// Assinatura XML (xmldsig) como a autoridade a grava; os valores em base64 ficam como texto,
    /// para voltarem iguais.
    /// </summary>
    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignatureType
    {
        public SignedInfoType SignedInfo { get; set; }
        public string SignatureValue { get; set; }
        public KeyInfoType KeyInfo { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class SignedInfoType
    {
        public AlgoritmoType CanonicalizationMethod { get; set; }
        public AlgoritmoType SignatureMethod { get; set; }
        public ReferenceType Reference { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class AlgoritmoType
    {
        [XmlAttribute]
        public string Algorithm { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class ReferenceType
    {
        [XmlArrayItem("Transform", IsNullable = false)]
        public AlgoritmoType[] Transforms { get; set; }

        public AlgoritmoType DigestMethod { get; set; }
        public string DigestValue { get; set; }

        [XmlAttribute]
        public string URI { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class KeyInfoType
    {
        public X509DataType X509Data { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2000/09/xmldsig#")]
    public class X509DataType
    {
        public string X509Certificate { get; set; }
    }
}
