using System;
using Cert.Model;

namespace Cert
{
    /// <summary>
    /// Resposta das chamadas do agente, devolvida em JSON ao ERP
    /// </summary>
    public class Retorno
    {
        public String cStat { get; set; }

        public String xMotivo { get; set; }

        public bool Sucess { get; set; }
    }

    /// <summary>
    /// Documento devolvido pela API do ERP: o XML a enviar e o tipo (1 CT-e, 2 MDF-e, 3 NF-e)
    /// </summary>
    public class XML
    {
        public int? id { get; set; }

        public int tipo_registro { get; set; }

        public String xml { get; set; }

        public String cnpj { get; set; }

        public String ultNSU { get; set; }
    }

    /// <summary>
    /// Dados da aplicação web que chama o agente
    /// </summary>
    public class Conexao
    {
        public String nomeApp { get; set; }

        public String urlApp { get; set; }

        public String iconeApp { get; set; }
    }

    /// <summary>
    /// Carta de correção do CT-e: o XML do CT-e e os campos corrigidos
    /// </summary>
    public class Correcao
    {
        public String xml { get; set; }

        public CartaCorrecao CCE { get; set; }
    }

    /// <summary>
    /// Encerramento do MDF-e chamado de fora: o XML do MDF-e e a data
    /// </summary>
    public class Encerrar
    {
        public String xml { get; set; }

        public String data { get; set; }
    }

    /// <summary>
    /// Filtro das manifestações do destinatário por período
    /// </summary>
    public class FiltroMDe
    {
        public int id { get; set; }

        public String inicio { get; set; }

        public String fim { get; set; }

        public String filtro_situacao { get; set; }

        public int operacao { get; set; }
    }
}
