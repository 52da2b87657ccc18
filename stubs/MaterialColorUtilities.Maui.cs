// Stand-in for MaterialColorUtilities.Maui: the dynamic colours come from the stand-in device's wallpaper colour.
namespace MaterialColorUtilities.Maui;

public interface IMaterialColorService
{
    static IMaterialColorService Current { get; } = new WallpaperColorService();

    void Initialize(ResourceDictionary resources);
}

public class WallpaperColorService : IMaterialColorService
{
    // The stand-in device's wallpaper colour.
    public static Color Wallpaper = Color.FromArgb("#3B6EA5");

    public void Initialize(ResourceDictionary resources)
    {
        resources["Primary"] = Wallpaper;
        resources["OnPrimary"] = Wallpaper.WithLuminosity(0.9f);
        resources["Background"] = Wallpaper.WithLuminosity(0.1f);
    }
}
