// Stand-in for the update file host (files.example/software/updates/): serves the update file
// (update.xml, the newest version of each product) and the readme files it names, from
// Data/updates/.
using System.IO;

namespace OnlineServices
{
    public sealed class UpdateService : IService
    {
        const string Folder = "/software/updates/";

        public bool Handles(Request request)
        {
            return request.Host == "files.example" && request.Path.StartsWith(Folder);
        }

        public Response Handle(Request request)
        {
            string name = request.Path.Substring(Folder.Length);
            string file = Path.Combine(Server.DataFolder, "updates", name);
            if (name.Length == 0 || name.Contains("/") || name.Contains("..") || !File.Exists(file))
                return Response.NotFound();
            string text = File.ReadAllText(file);
            return name.EndsWith(".xml") ? Response.Xml(text) : Response.Text(text);
        }
    }
}
