/*
 * Shows the profile's folders as buttons. Tapping one shows that folder's description and its
 * titles, and each title opens a TitlePage. Everything is rebuilt from App.profile each time the
 * page appears.
 */
using cymedor.Animator;
using MangaDex;

namespace cymedor;

public partial class LibraryPage : ContentPage
{
    public LibraryPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The folders are read anew each time the tab is shown, as reading and downloading change them.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Clearing first keeps a return to the tab from adding a second set of buttons.
        foldersLayout.Clear();
        titlesLayout.Clear();
        folderDescription.Text = "";

        List<Button> folders = new List<Button>();
        foreach (var folder in App.profile.folders)
        {
            Button button = new Button { Text = folder.Key, BackgroundColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].primary) };
            // Each pass of the loop has its own folder variable, so every button opens its own
            // folder.
            button.Clicked += (object sender, EventArgs e) => ShowFolder(folder.Value);
            folders.Add(button);
            foldersLayout.Add(button);
        }
        await Animations.ShowFolders(folders);
    }

    private void ShowFolder(Folder folder)
    {
        folderDescription.Text = folder.description;
        titlesLayout.Clear();

        foreach (Manga manga in folder.titles)
        {
            // The first entry of the title dictionary is shown, whatever its language.
            Button title = new Button { Text = manga.attributes.title.First().Value, BackgroundColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].halo) };
            title.Clicked += async (object sender, EventArgs e) => await Navigation.PushModalAsync(new TitlePage(manga));
            titlesLayout.Add(title);
        }
    }
}
