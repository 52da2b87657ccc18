/*
 * Code-behind for the profile page. On construction it shows the stored user name as the entry
 * placeholder and loads the avatar. Renaming, deletion and avatar changes all go through the
 * shared App.profile object and AvatarsManager. After a deletion, the placeholder and avatar are
 * read again, so the page shows the reset profile without being rebuilt. Integrations and settings
 * open as modal pages.
 */
using CommunityToolkit.Maui.Views;
using CSharpShellCore;
using cymedor.Avatars;

namespace cymedor;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ProfilePage : ContentPage
{
	public ProfilePage()
	{
		InitializeComponent();
        Random rnd = new Random();
        // NextDouble gives each axis a value in [0,1), so the gradient's centre is placed
        // somewhere new each time the page is created.
        gradientBrush.Center = new Point(rnd.NextDouble(), rnd.NextDouble());
        usernameEntry.Placeholder = App.profile.userName;
        // The name is committed only when the entry loses focus, not on each keystroke.
        usernameEntry.Unfocused += (object sender, FocusEventArgs e) => { ChangeName(sender, e); };
        // An exception from loading the avatar is ignored so the page still builds; the avatar
        // then keeps its previous image source.
        try
        {
            avatar.ImageSource = AvatarsManager.LoadAvatar();
        }
        catch
        {
        }
    }

    private void ChangeName(object sender, EventArgs e)
    {
        // The entry's text is empty until the user types, because the current name is only the
        // placeholder. Null, empty or unchanged text therefore writes nothing and shows no toast.
        if((usernameEntry.Text != null) && (usernameEntry.Text != "") && (usernameEntry.Text != App.profile.userName))
        {
            App.profile.ChangeUserName(usernameEntry.Text);
            Toast.MakeText("Новое имя сохранено").Show();
        }
    }

    private async void DeleteProfile(object sender, EventArgs e)
    {
        bool answer = await this.DisplayAlert("Вы уверены?", "Удалится вся ваша информация, включая историю просмотренных тайтлов и ваши папки (кроме Saved). Вы уверены в этом?\n\nНастройки DOTAKU будут сохранены.", "Да, удалить!", "Отменить");
        if (answer == true)
        {
            NotificationPopup popup = new NotificationPopup("С концами", "Прощайте, " + App.profile.userName + ". По вашим же требованиям мы НЕ будем помнить о Вас...", duration: 7000);
            this.ShowPopup(popup);
            // The farewell popup is shown before this awaited deletion. Only after deletion
            // finishes are the placeholder and avatar read back from the reset profile.
            await App.profile.DeleteProfile();
            Toast.MakeText("Все данные удалены").Show();
            usernameEntry.Placeholder = App.profile.userName;
            avatar.ImageSource = AvatarsManager.LoadAvatar();
        }
    }

    private void OpenAchievements(object sender, EventArgs e)
    {
        Toast.MakeText("В новых версиях...").Show();
    }

    private void OpenStatistics(object sender, EventArgs e)
    {
        Toast.MakeText("В новых версиях...").Show();
    }

    private async void OpenIntegrations(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new IntegrationsPage());
    }

    private async void OpenSettings(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new SettingsPage());
    }

    private async void OpenLink(object sender, EventArgs e)
    {
        // The target address is stored as text in the tapped ImageButton's BindingContext.
        var uri = new Uri(((ImageButton)sender).BindingContext.ToString());
        await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
    }

    private async void SetProfileImage(object sender, TappedEventArgs e)
    {
        string actionSheet = await this.DisplayActionSheet("Выберите источник аватарки", "Отмена", null, new string[] { "Выбрать с устройства", "Стандартные аватарки", "Gravatar" });
        // Matching is done on the exact button labels. Cancel returns the cancel label, and
        // dismissing the sheet may return null; both fall through to default and do nothing.
        switch (actionSheet)
        {
            case "Выбрать с устройства": AvatarsManager.ChooseFromStorage(this);break;
            case "Gravatar": AvatarsManager.ChooseFromGravatar(this);break;
            case "Стандартные аватарки": AvatarsManager.ChooseFromApp(this);break;

            default: break;
        }
    }
}
