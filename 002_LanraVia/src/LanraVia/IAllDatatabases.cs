/*
 * Declares a registry of database ViewModels. It holds the full list and named roles (selected,
 * active, GPS online logs, shared locations, own data), and offers name listing, map-cache lookup,
 * creation by datatype flags, deletion, renaming and disposal.
 */
using ProjNet.CoordinateSystems;
using System.Collections.Generic;


namespace LanraVia
{
    namespace Db
    {
        /// <summary>
        /// Helper functions for datatbases
        /// </summary>
        public interface IAllDatatabases
        {
            List<ViewModel> AllDBs { get; set; }
            ViewModel SelectedDb { get; set; }
            ViewModel ActiveDb { get; set; }
            ViewModel GpsOnlineLogs { get; set; }
            ViewModel SharedLocations { get; set; }
            ViewModel MyData { get; set; }
            List<ViewModel> DBsList { get; }

            List<string> AllDBsNames();
            ViewModel GetMapCache(string map_name);
            ViewModel CreateStandardDb(string name, EnumsConsts.eDatatypes flags);
            bool Delete(ViewModel db);

            ViewModel RenameDb(ViewModel db, string newname);
            void Dispose();
        }
    }
}
