/*
 * Shows the bundled default avatars as image buttons in a flex layout. Tapping one copies that
 * asset into internal storage as the app-sourced avatar, saves the profile, refreshes the avatar
 * on the given ProfilePage and closes this modal.
 */
using cymedor.Avatars;
using MauiLib;

namespace cymedor;

public partial class DefaultAvatarsPage : ContentPage
{
	private ProfilePage profilePage;

	public DefaultAvatarsPage(ProfilePage page)
	{
		InitializeComponent();
		profilePage = page;
		FillLayout();
    }

	private void FillLayout()
	{
		foreach(string avatar in AvatarsManager.GetDefaultAvatarsFilePath())
		{
			flexLayout.Children.Add(CreateCard(avatar));
		}
	}

	private ImageButton CreateCard(string filePath)
	{
		var card = new ImageButton()
		{
			WidthRequest = 150,
			HeightRequest = 150,
			CornerRadius = 15,
			Margin = 5,
			Source = ImageSource.FromStream(() =>
			{
				// This is passed as a factory, so the asset stream opens when the image loads
				// rather than here.
				return Ui.GetAsset(filePath);
			})
		};

		card.Clicked += async (object sender, EventArgs e) =>
		{
			App.profile.avatarSource = AvatarSource.app;
			await AvatarsManager.CopyPhotoToInternalStorage(Path.GetFileName(filePath), Ui.GetAsset(filePath));
			await App.profile.SaveProfile();
			profilePage.avatar.ImageSource = AvatarsManager.LoadAvatar();
			await Navigation.PopModalAsync();
		};
		return card;
	}
	private async void ClosePage(object sender, EventArgs e)
	{
		await Navigation.PopModalAsync();
	}
}
