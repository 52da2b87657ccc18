// Stand-in for the Android part of MAUI Essentials' files: on plain net10.0 file types and reading a picked file
// are not implemented (FilePickerFileType's type initializer throws), so the phone gives the MIME types Android
// gives and opens picked files from its storage.
using HarmonyLib;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Phone;

public static class PlatformFiles
{
    private static readonly Dictionary<string, string> mimeTypes = new()
    {
        ["PlatformImageFileType"] = "image/*",
        ["PlatformPngFileType"] = "image/png",
        ["PlatformJpegFileType"] = "image/jpeg",
        ["PlatformVideoFileType"] = "video/*",
        ["PlatformPdfFileType"] = "application/pdf",
    };

    private static bool installed;

    public static void Install()
    {
        if (installed) return;
        installed = true;
        var harmony = new Harmony("dotaku.phone");
        foreach (var name in mimeTypes.Keys)
            harmony.Patch(AccessTools.Method(typeof(FilePickerFileType), name), prefix: new HarmonyMethod(typeof(PlatformFiles), nameof(Android)));
        harmony.Patch(AccessTools.Method(typeof(FileBase), "PlatformOpenReadAsync"), prefix: new HarmonyMethod(typeof(PlatformFiles), nameof(OpenRead)));
    }

    private static bool Android(System.Reflection.MethodBase __originalMethod, ref FilePickerFileType __result)
    {
        __result = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>> { [DevicePlatform.Android] = [mimeTypes[__originalMethod.Name]] });
        return false;
    }

    private static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }
}
