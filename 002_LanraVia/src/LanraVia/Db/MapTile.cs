/*
 * Stores one map tile as a row: zoom Z, column X and row Y are each indexed for lookup, and Tile
 * holds its raw bytes.
 */
using LanraVia.Db.SQLite;



namespace LanraVia.Db
{
    public class MapTile
    {
        [AutoIncrement]
        [PrimaryKey]
        public int Id { get; set; }

        [Indexed]
        public int Z { get; set; }

        [Indexed]
        public int X { get; set; }

        [Indexed]
        public int Y { get; set; }

        public byte[] Tile { get; set; }
    }
}
