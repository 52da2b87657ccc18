// Stand-in for MauiLib of the CSharpShell runtime: the app's assets are the files under "Assets" in its output folder.
namespace MauiLib;

public static class Ui
{
    private static string Root => Path.Combine(AppContext.BaseDirectory, "Assets");

    public static string[] Assets => Directory.GetFiles(Root, "*", SearchOption.AllDirectories)
        .Select(file => Path.GetRelativePath(Root, file)).Order().ToArray();

    public static Stream GetAsset(string path) => File.OpenRead(Path.Combine(Root, path));
}
