// Stand-in for the web tile servers: any URL ending in /z/x/y.png (or .jpg) gets a blank
// placeholder image made for that tile.
using System.Text.RegularExpressions;

namespace OnlineServices
{
    public sealed class TileService : IService
    {
        static readonly Regex TilePath = new Regex(@"/(\d+)/(\d+)/(\d+)\.(png|jpg|jpeg)$");

        public bool Handles(Request request)
        {
            return TilePath.IsMatch(request.Path);
        }

        public Response Handle(Request request)
        {
            Match m = TilePath.Match(request.Path);
            int z = int.Parse(m.Groups[1].Value), x = int.Parse(m.Groups[2].Value), y = int.Parse(m.Groups[3].Value);
            if (x >= (1 << z) || y >= (1 << z))
                return Response.NotFound();
            return Response.Bytes(Png.Blank(256, 256), "image/png");
        }
    }
}
