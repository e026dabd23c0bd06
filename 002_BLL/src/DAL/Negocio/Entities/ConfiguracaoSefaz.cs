/*
 * Entity grouping the settings for NFe, CTe and MDFe work. The constructor creates the three
 * version objects, so each starts with its own default versions, and sets per-kind defaults:
 * environment type 2, emission type 1, models "55", "57" and "58", starting numbers and lots of 1,
 * ult_nsu "0" and fuso "-02:00". Certificate, state and description fields are left null, and
 * tipo_transmissao starts at 0.
 */
using System;

namespace DAL.Negocio.Entities
{
    public class ConfiguracaoSefaz: AbstractEntity
    {
        public ConfiguracaoSefaz()
        {
            this.salvar_xml_servicos = false;
            this.ConfigNFe = new ConfiguracaoNFe();
            this.ConfigCTe = new ConfiguracaoCTe();
            this.ConfigMDFe = new ConfiguracaoMDFe();
            this.tp_amb_cte = 2;
            this.tp_amb_mdfe = 2;
            this.tp_amb_nfe = 2;
            this.tp_emis_cte = 1;
            this.tp_emis_mdfe = 1;
            this.tp_emis_nfe = 1;
            this.modelo_documento_nfe = "55";
            this.modelo_documento_cte = "57";
            this.modelo_documento_mdfe = "58";
            this.time_out = 300000;
            this.salvar_xml_servicos = false;
            // Series are strings, so their leading zeros are kept exactly ("000" for CTe, "001"
            // for NFe and MDFe).
            this.cte_serie = "000";
            this.cte_numero = 1;
            this.cte_id_lote = 1;

            this.nfe_serie = "001";
            this.nfe_numero = 1;

            this.mdfe_serie = "001";
            this.mdfe_numero = 1;
            this.mdfe_id_lote = 1;
            this.ult_nsu = "0";
            this.fuso = "-02:00"; 
        }

        public String cte_serie { get; set; }

        public int cte_numero { get; set; }

        public int cte_id_lote { get; set; }

        public string nfe_serie { get; set; }

        /// <summary>
        /// Unlike cte_numero and mdfe_numero, this number is nullable, so callers must handle a
        /// missing value.
        /// </summary>
        public int? nfe_numero { get; set; }

        public string mdfe_serie { get; set; }

        /// <summary>
        /// Not set in the constructor, so the NFe lot id starts at 0, while the CTe and MDFe lot
        /// ids start at 1.
        /// </summary>
        public int nfe_id_lote { get; set; }

        public int mdfe_numero { get; set; }

        public int mdfe_id_lote { get; set; }

        public int time_out { get; set; }

        public String uf_config { get; set; }

        public int? tp_amb_nfe { get; set; }

        public int? tp_amb_cte { get; set; }

        public int? tp_amb_mdfe { get; set; }

        public int? tp_emis_nfe { get; set; }

        public int? tp_emis_cte { get; set; }

        public int? tp_emis_mdfe { get; set; }

        public int tipo_transmissao { get; set; }

        public String modelo_documento_nfe { get; set; }

        public String modelo_documento_cte { get; set; }

        public String modelo_documento_mdfe { get; set; }

        public bool salvar_xml_servicos { get; set; }

        public String nome_certificado { get; set; }

        public String senha_certificado { get; set; }

        public String descricao_config { get; set; }

        public int? emitente_id { get; set; }

        /// <summary>
        /// Kept as a string and starts at "0" instead of null.
        /// </summary>
        public String ult_nsu { get; set; }

        public String fuso { get; set; }

        public String arquivo_certificado { get; set; }

        public ConfiguracaoNFe ConfigNFe { get; set; }

        public ConfiguracaoCTe ConfigCTe { get; set; }

        public ConfiguracaoMDFe ConfigMDFe { get; set; }

        /// <summary>
        /// Non-nullable, so an unset expiry date reads as DateTime.MinValue instead of null.
        /// </summary>
        public DateTime data_vencimento_certificado { get; set; }
    }
}
