/*
 * Serializable description of a data action on one table: its action type, its key field names and
 * whether identity values may be inserted.
 */
using System;
using System.Collections.Generic;

namespace RALRITIA.Common.Domain
{
    [Serializable()]
    public class DBMDataAction
    {
        public string Table { get; set; }
        public DBMDataActionType Type { get; set; }
        public List<string> KeyFields { get; set; }
        public bool AllowIdentityInsert { get; set; }

        /// <summary>
        /// Defaults to an Insert on an empty table name with an empty key list.
        /// </summary>
        public DBMDataAction()
        {
            this.Table = "";
            this.Type = DBMDataActionType.Insert;
            this.KeyFields = new List<string>();
            this.AllowIdentityInsert = false;
        }
    }
}
