/*
 * A category record that fulfils IMark: only Id (auto-increment key), Name and Flags (both
 * indexed) and Datatype lack Ignore. Every other IMark member is kept out of the database mapping
 * and holds only in-memory values.
 */
using System;
using LanraVia.Db.SQLite;

namespace LanraVia.Db
{
    public class Categorie : IMark
    {
        [PrimaryKey, AutoIncrement] public int Id { get; set; } //IMark
        [Indexed] public string Name { get; set; } //IMark
        [Indexed] public int Flags { get; set; } //IMark

        [Ignore] public string Info { get; set; }
        [Ignore] public int IdCat { get; set; }
        [Ignore] public string Source { get; set; }
        [Ignore] public string Summary { get; set; }
        [Ignore] public bool Visible { get; set; }
        [Ignore] public int Rating { get; set; }
        [Ignore] public int Layer { get; set; }
        [Ignore] public DateTime Datetime { get; set; }
        /// <summary>
        /// DatetimeLocal always yields default(DateTime) and Clone always returns null, so callers
        /// copying a category through IMark get no copy.
        /// </summary>
        [Ignore] public DateTime DatetimeLocal { get {return default(DateTime);} } //IMark
        [Ignore] public IMark Clone { get { return null; } } //IMark
        [Ignore] public DateTime LastUsed { get; set; } //IMark
        [Ignore] public bool Selected { get; set; } //IMark

        public EnumsConsts.eDatatypes Datatype { get; set; }
    }
}
