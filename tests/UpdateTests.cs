/*
 * Checks the update button in settings against the web data folder: a newer release offers its
 * changelog and a download link, a release tagged with the running version shows the up-to-date
 * toast, and with the network off an offline toast is shown. A repository file fetched through
 * GithubApi is compared with the file in that data folder.
 */
using cymedor;
using Github.Api;
using Newtonsoft.Json.Linq;
using Phone;

namespace Tests;

public class UpdateTests
{
    [Fact]
    public void UpdateCheckOffersTheNewVersionOrSaysThereIsNone()
    {
        var device = PhoneRun.StartUser();
        device.Tap(device.Shown().Button("Настройки"));
        var check = device.CurrentPage.Button("Проверить обновления");

        device.Tap(check);
        // The first dialog offers Changelog; it opens an alert with the release body and the
        // buttons Скачать and ок.
        device.Choose("Changelog");
        Assert.True(PhoneRun.Showed("alert: Changelog: - Загрузка манги для чтения без интернета\n- Поиск аниме по кадру\n- Исправлены ошибки читалки [Скачать | ок]"));
        device.Choose("Скачать");
        Assert.True(PhoneRun.Showed("browser: https://github.com/cymedor/DOTAKU/releases/latest"));

        string data = PhoneDevice.Web.DataFolder;
        string sameVersion = Directory.CreateTempSubdirectory("dotaku-data").FullName;
        Directory.CreateDirectory(Path.Combine(sameVersion, "github/cymedor/DOTAKU"));
        // The release in the temporary data folder has the running version as its tag and an empty
        // body; the original folder is restored in finally for the checks after it.
        File.WriteAllText(Path.Combine(sameVersion, "github/cymedor/DOTAKU/release.json"), new JObject { ["tag_name"] = AppInfo.VersionString, ["body"] = "" }.ToString());
        PhoneDevice.Web.DataFolder = sameVersion;
        try
        {
            device.Tap(check);
        }
        finally
        {
            PhoneDevice.Web.DataFolder = data;
        }
        Assert.True(PhoneRun.Showed("toast: У вас последняя версия"));

        device.Network.Set(false);
        // With the network off, the same button only shows the offline toast.
        device.Tap(check);
        Assert.True(PhoneRun.Showed("toast: Нет соединения с интернетом"));
    }

    [Fact]
    public void FileFromTheRepositoryContentsComesAsText()
    {
        var device = PhoneRun.Start();
        // Await pumps the main thread until the fetch completes, and the text must equal the data
        // file exactly.
        string text = device.Await(GithubApi.GetCodeFromFile("https://api.github.com/repos/cymedor/DOTAKU/contents/downloadTips.json"));

        Assert.Equal(File.ReadAllText(Path.Combine(PhoneDevice.Web.DataFolder, "github/cymedor/DOTAKU/downloadTips.json")), text);
    }
}
