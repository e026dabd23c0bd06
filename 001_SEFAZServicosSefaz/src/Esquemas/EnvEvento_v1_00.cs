using System.Xml.Serialization;

namespace EnvEvento_v1_00
{
    /// <summary>
    /// Lote de eventos (envEvento); o serviço lê só o idLote, que dá nome aos arquivos.
    /// </summary>
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("envEvento", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TEnvEvento
    {
        public string idLote { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
