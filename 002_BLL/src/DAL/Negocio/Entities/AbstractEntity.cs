/*
 * Base class for entities, holding a nullable id, insert and update audit fields for user and
 * date, and a log flag. A new instance starts with id 0 rather than null and isLogTable true.
 */
using System;

namespace DAL.Negocio.Entities
{
    public abstract class AbstractEntity
    {
        public AbstractEntity()
        {
            id = 0;
            isLogTable = true;
        }

        private string _user_insert;
        private string _user_update;
        private DateTime? _date_insert;
        private DateTime? _date_update;
        
        public int? id { get; set; }

        public virtual string user_insert { get { return _user_insert; } set { _user_insert = value; } }

        public virtual string user_update { get { return _user_update; } set { _user_update = value; } }

        public virtual DateTime? date_insert { get { return _date_insert; } set { _date_insert = value; } }

        public virtual DateTime? date_update { get { return _date_update; } set { _date_update = value; } }

        /// <summary>
        /// Returns null when date_insert is unset; otherwise returns the date through
        /// DateTime.ToString with the current culture's default format.
        /// </summary>
        public virtual String DateInsertToString
        {
            get
            {
                if (date_insert.HasValue)
                    return this.date_insert.Value.ToString();
                else 
                    return null;
            }
        }

        public bool isLogTable { get; set; }

        /// <summary>
        /// IdEntity reads and writes the same id, so setting either one changes both.
        /// </summary>
        public int? IdEntity { get { return id; } set { id = value; } }
    }
}
