using System.Reflection;

// The app's version (App.Version), as the manifest's versionName 1.0; the update check compares it
// with the update file.
[assembly: AssemblyTitle("LanmeTra")]
[assembly: AssemblyVersion("1.0.0.0")]
