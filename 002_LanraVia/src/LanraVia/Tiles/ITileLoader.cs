using System.Threading.Tasks;
using LanraVia.Db;

namespace LanraVia.Tiles
{
    /// <summary>
    /// The bool return lets the receiver answer each progress message.
    /// </summary>
    public delegate bool ReportProgress(string mess);

	/// <summary>
	/// Dispose is declared here directly, not through IDisposable.
	/// </summary>
	public interface ITileLoader
	{
        // returns the requested tile as jpeg or png byte array
        Task<byte[]> GetTile(int x, int y, int zoom);

        MapItem MapInfo { get; }

        ReportProgress ReportProgress { get; }

        void Dispose();
    }
}
