/*
 * Picks, stores and loads the user's avatar. A chosen image is copied into the user profile folder
 * under its own file name, and that bare name is kept in App.profile.avatarPath.
 * App.profile.avatarSource decides whether LoadAvatar reads that file or builds a Gravatar image
 * from the saved email. The Choose methods are UI entry points that take a ProfilePage and update
 * the profile. First-run setup copies a random bundled asset.
 */
using MauiLib;
using CSharpShellCore;
using CommunityToolkit.Maui.ImageSources;

namespace cymedor.Avatars;

public class AvatarsManager
{
    /// <summary>
    /// Keeps only assets whose immediate parent folder is named "Avatars", so the array is empty if
    /// none match.
    /// </summary>
    public static string[] GetDefaultAvatarsFilePath()
    {
        Console.WriteLine("Обращение к ассетам...");
        List<string> avatars = new List<string>();
        foreach (var asset in Ui.Assets)
        {
            if (Directory.GetParent(asset).Name == "Avatars")
            {
                avatars.Add(asset);
            }
        }

        return avatars.ToArray();
    }

    public static void SetAvatarFirstTime()
    {
        // Вообще, это просто установка аватара по умолчанию
        App.profile.avatarSource = AvatarSource.app;
        Console.WriteLine("Начинаю подбор аватарки...");
        Random rnd = new Random();
        string[] avatars = GetDefaultAvatarsFilePath();
        // The upper bound of Next is exclusive, so with 5 avatars the index is 0 to 4. With none,
        // the array is empty and indexing it throws.
        string avatarPath = avatars[rnd.Next(0, avatars.Length)];
        Console.WriteLine(avatarPath + " - путь");
        Console.WriteLine("Сохраняю аватарку в хранилище данных...");
        // Тут я отправляю на сохранение имя файла и поток байтов, чтобы скопировать файл
        CopyPhotoToInternalStorage(Path.GetFileName(avatarPath), Ui.GetAsset(avatarPath));
        // Only the bare file name is stored, the same one the copy writes, because both loaders
        // combine it with the profile folder.
        App.profile.avatarPath = Path.GetFileName(avatarPath);
    }

    public static ImageSource LoadAvatar()
    {
        // Every source other than storage and app, including gravatar, falls through to the
        // Gravatar loader.
        switch (App.profile.avatarSource)
        {
            case AvatarSource.storage:
                return LoadAvatarFromStorage();
            case AvatarSource.app:
                return LoadAvatarFromApp();
            default:
                return LoadAvatarFromGravatar();
        }
    }

    private static ImageSource LoadAvatarFromStorage()
    {
        return ImageSource.FromFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), App.profile.avatarPath));
    }

    private static ImageSource LoadAvatarFromGravatar()
    {
        // MysteryPerson is the Gravatar default image shown when the email has no avatar of its
        // own.
        return new GravatarImageSource{Email = App.profile.integrations.gravatar.email, Image = DefaultImage.MysteryPerson};
    }

    private static ImageSource LoadAvatarFromApp()
    {
        return ImageSource.FromFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), App.profile.avatarPath));
    }

    /// <summary>
    /// Callers that do not await it may move on before SaveProfile finishes; ChooseFromStorage
    /// awaits it, so a failed copy reaches its error alert. The previous avatar file is deleted
    /// before avatarPath is overwritten; if the new name matches the old one, the file is deleted
    /// and then recreated.
    /// </summary>
    public static async Task CopyPhotoToInternalStorage(string fileName, Stream fileStream)
    {
        // The using declaration disposes the caller's stream when the method ends, so the caller
        // must not use it afterwards.
        using var stream = fileStream;
        // старый аватар нужно удалить
        if (App.profile.avatarPath != null)
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), App.profile.avatarPath));
        App.profile.avatarPath = fileName;

        using var newFile = File.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), App.profile.avatarPath));
        stream.CopyTo(newFile);
        newFile.Close();
        await App.profile.SaveProfile();
    }

    public static async void ChooseFromStorage(ProfilePage page)
    {
        // A null result means the picker was cancelled, and nothing changes.
        var result = await FilePicker.Default.PickAsync(PickOptions.Images);
        if (result != null)
        {
            try
            {
                // Result blocks until the picked file's stream opens. Its failures, like those of
                // the copy, are caught below and shown in an alert with the full exception text.
                await CopyPhotoToInternalStorage(result.FileName, result.OpenReadAsync().Result);
                // The source is switched only after the copy succeeds, so a failed copy leaves the
                // previous avatarSource in place.
                App.profile.avatarSource = AvatarSource.storage;
                page.avatar.ImageSource = LoadAvatar();
                await App.profile.SaveProfile();
                page.avatar.ImageSource = LoadAvatar();
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Ошибка", ex.ToString(), "Ok");
                Console.WriteLine(ex.ToString());
            }
        }
    }

    public static async void ChooseFromGravatar(ProfilePage page)
    {
        // Only a non-null email is checked; the address itself is not validated, which the warning
        // tells the user.
        if (App.profile.integrations.gravatar.email != null)
        {
            await page.DisplayAlert("Предупреждение", "Учтите, что если Вы написали свой логин не правильно, аватар не подгрузится.\n\nGravatar загрузится после перезапуска.", "ок");
            App.profile.avatarSource = AvatarSource.gravatar;
            await App.profile.SaveProfile();
        }
        else
        {
            await page.DisplayAlert("Ой...", "Похоже что Вы не подключены к системе \"Gravatar\". Залогиньтесь через страницу с интеграциями.", "ок");
        }
    }

    public static async void ChooseFromApp(ProfilePage page)
    {
        await page.Navigation.PushModalAsync(new DefaultAvatarsPage(page));
    }
}
