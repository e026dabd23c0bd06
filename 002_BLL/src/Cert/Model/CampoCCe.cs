/*
 * Entity holding one changed field as strings (description, name, item number, group, field and
 * new value), the kind of item CartaCorrecao keeps in its Campos list.
 */
using System;

using DAL.Negocio.Entities;

namespace Cert.Model
{
    public class CampoCCe: AbstractEntity
    {
        public CampoCCe()
        {

        }

        public String desc_campo { get; set; }

        public String nome_campo { get; set; }

        public String nro_item_alterado { get; set; }

        public String grupo_alterado { get; set; }

        public String campo_alterado { get; set; }

        public String valor_alterado { get; set; }

        public int? fis_fis_carta_correcao_id { get; set; }

        /// <summary>
        /// Non-nullable, so it stays 0 when never set.
        /// </summary>
        public int index_campo_cce { get; set; }

    }
}
