/*
 * Builds a page that lists every localized tag with a switch marking it red in the user's profile.
 * Each toggle adds or removes the tag's key in App.profile.redTags and saves the profile at once,
 * and the MangaDex search drops any title that carries a red tag.
 */
using cymedor;

namespace DOTAKU.Pages;

public partial class TagsControl : ContentPage
{
    public TagsControl()
    {
        InitializeComponent();

        foreach (var tag in TagsLocalization.tags)
        {
            // The switch starts from whether the profile already holds this tag's key.
            Switch redTagSwitch = new Switch { IsToggled = App.profile.redTags.Contains(tag.Key), VerticalOptions = LayoutOptions.Center };
            redTagSwitch.Toggled += async (object sender, ToggledEventArgs e) =>
            {
                // The profile keeps the English tag names, as the search compares them.
                if (e.Value) App.profile.redTags.Add(tag.Key);
                else App.profile.redTags.Remove(tag.Key);
                // Every single toggle writes the whole profile, so nothing is lost if the page is
                // closed without a further step.
                await App.profile.SaveProfile();
            };

            // The name label takes the current theme's primary colour once, at construction.
            tagsLayout.Add(new HorizontalStackLayout
            {
                Spacing = 10,
                Children =
                {
                    redTagSwitch,
                    new VerticalStackLayout
                    {
                        WidthRequest = 280,
                        Children =
                        {
                            new Label { Text = tag.Value.name, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].primary) },
                            new Label { Text = tag.Value.description, FontSize = 12 }
                        }
                    }
                }
            });
        }
    }

    private async void ClosePage(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
