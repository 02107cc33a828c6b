/*
 * Seeds the database with one OpenStreetMap tile map through the view model; a database that
 * already lists maps is left untouched.
 */
using System.Linq;
using LanraVia.Db;

namespace LanraVia.Helpers
{
    /// <summary>
    /// Seeds the MyData database with a plain online map.
    /// </summary>
    public static class SampleMaps
    {
        public static void AddSampleMaps(ViewModel viewmodel)
        {
            // Any map already present stops the seeding, so user maps are never joined by this
            // sample.
            if (viewmodel.GetMaps(0).Any())
                return;
            viewmodel.SaveMap(new MapItem
            {
                IdCat = viewmodel.GetOrCreateCategorieId(null, EnumsConsts.eDatatypes.Map),
                Name = "OpenStreetMap",
                Url = "https://tile.openstreetmap.org/{0}/{1}/{2}.png",
                ImageExt = ".png",
                Visible = true,
                Datetime = System.DateTime.Now
            });
        }
    }
}
