/*
 * Declares search-source and sort-order enums and an async search contract for online portals.
 */
using LanraVia.Geo;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LanraVia.Portal {
    public enum eSearchWhere {
        Nominatim,
        NominatimReverse,
        OsmOverpass,
        Database,
        GPSies,
        easyROUTES,
        HERE,
        Twitter,
        /// <summary>
        /// These aliases reuse earlier values, so INIT, OpenStreetMap and NominatimForward all
        /// equal Nominatim.
        /// </summary>
        NominatimForward = Nominatim,
        OpenStreetMap = Nominatim,
        INIT = Nominatim,
        easyRoutes_ = easyROUTES
    }

    public enum eSortResult {
        None,
        Distance,
        LastUsed,
        Rating,
        SORT_BY_NAME_SIMILARITY,
        /// <summary>
        /// Aliases share earlier values; for example, Time and MinFavorite both equal LastUsed.
        /// </summary>
        NoSort = None,
        Min = Distance,
        MinFavorite = LastUsed,
        MinRank = Rating,
        Time = LastUsed,
        Fav = Rating
    }

    public interface IOnlinePortal {
        Task<SearchResults> Search(SearchJob search);

        List<Category> Categories { get; }
    }
}
