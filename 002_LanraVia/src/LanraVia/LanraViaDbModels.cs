/*
 * Declares the record contracts for stored marks. IMark holds identity, text, visibility, rating,
 * layer and usage time. IMarkEx wraps an IMark with its track segments, bounding box, vector,
 * owning ViewModel, datatype and a Save call. IMarkPoint describes one track point with position,
 * depth, course, speed, running totals and a Coordinate. IMarkStyle carries two colours, two sizes
 * and a symbol name.
 */
using System;

namespace LanraVia
{
    namespace Db
    {
        /// <summary>
        /// Interface for Mark.
        /// </summary>
        public interface IMark
        {
            int Id { get; set; }
            int IdCat { get; set; }
            string Name { get; set; }
            string Info { get; set; }
            string Source { get; set; }
            string Summary { get; set; }
            bool Visible { get; set; }
            bool Selected { get; set; }
            int Flags { get; set; }
            int Rating { get; set; }
            int Layer { get; set; }

            DateTime DatetimeLocal { get; }
            DateTime LastUsed { get; set; }

            /// <summary>
            /// Clone is a property, not a method, so every read of it hands out an IMark object.
            /// </summary>
            IMark Clone { get; }
        }

        /// <summary>
        /// Interface for Mark-Plus
        /// </summary>
        public interface IMarkEx
        {
            LanraVia.Geo.LocationArea BoundingBox { get; }
            LanraVia.Geo.Segments Track { get; set; }
            /// <summary>
            /// Mark links the extended object to its base record, and Viewmodel ties it to the
            /// database ViewModel it belongs to.
            /// </summary>
            IMark Mark { get; set; }
            ViewModel Viewmodel { get; set; }
            EnumsConsts.eDatatypes Datatype { get; }
            void Save(bool full_save);
            bool NeedRecalc { get; set; }
            bool Hidden { get; set; }
            string Name2 { get; set; }
            LanraVia.Geo.LocationVector Vector { get; set; }
            /// <summary>
            /// SetVectorStart takes a Coordinate, while the Vector property is replaced as a whole.
            /// </summary>
            void SetVectorStart(LanraVia.Geo.Coordinate coo);
            IMarkEx Clone { get; }
        }

        /// <summary>
        /// Interface for Mark-Point.
        /// </summary>
        public interface IMarkPoint
        {
            /// <summary>
            /// Pos is separate from Id and IdParent, which tie the point to its parent record.
            /// </summary>
            int Pos { get; set; }
            int Id { get; set; }
            int IdParent { get; set; }
            double Lat { get; set; }
            double Lon { get; set; }
            double Alt { get; set; }
            double Depth { get; set; }
            double Course { get; set; }
            double Speed { get; set; }
            double TotalMeters { get; set; }
            double TotalSeconds { get; set; }
            DateTime Datetime { get; set; }
            LanraVia.Geo.Coordinate Coordinate { get; set; }
        }

        public interface IMarkStyle
        {
            int Color1 { get; set; }
            int Color2 { get; set; }
            int Size1 { get; set; }
            int Size2 { get; set; }
            string Symbol { get; set; }
        }
    }
}
