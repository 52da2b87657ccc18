/*
 * Show and hide transitions for MAUI views, built from fade, slide and scale animations combined
 * with IsVisible changes. Most toggles read the target's current IsVisible to decide whether to
 * open or close it. Animations started without await run alongside the awaited one, and the
 * returned task finishes when the awaited animation ends. Hide paths clear IsVisible only after
 * the motion ends. Show paths set IsVisible before animating so the motion can be seen.
 */
using Microsoft.Maui.Controls;

namespace cymedor.Animator;

public static class Animations
{
    /// <summary>
    /// Neither animation is awaited, so the fade and the slide back to the origin run together, and
    /// the returned task is already complete when the caller gets it.
    /// </summary>
    public static async Task ShowTitleCards(Frame frame)
    {
        frame.FadeTo(1, 500, Easing.CubicOut);
        frame.TranslateTo(0, 0, 500, Easing.CubicOut);
    }

    /// <summary>
    /// The search bar and the logo swap places. Whichever is visible slides 100 units aside, fades
    /// out and is hidden, and only then is the other shown and moved back to offset zero. The
    /// button moves 10 units left while the bar is open.
    /// </summary>
    public static async Task ToggleSearchBar(Frame searchBar, StackLayout logo, ImageButton searchButton)
    {
        if (searchBar.IsVisible)
        {
            searchButton.TranslateTo(0, 0, 100);
            searchBar.TranslateTo(100, 0, 250, Easing.CubicOut);
            await searchBar.FadeTo(0, 250, Easing.CubicOut);
            searchBar.IsVisible = false;

            logo.IsVisible = true;
            logo.TranslateTo(0, 0, 250, Easing.CubicOut);
            await logo.FadeTo(1, 250, Easing.CubicOut);
        }
        else
        {
            searchButton.TranslateTo(-10, 0, 100);
            logo.TranslateTo(-100, 0, 250, Easing.CubicOut);
            await logo.FadeTo(0, 250, Easing.CubicOut);
            logo.IsVisible = false;

            searchBar.IsVisible = true;
            searchBar.TranslateTo(0, 0, 250, Easing.CubicOut);
            await searchBar.FadeTo(1, 250, Easing.CubicOut);
        }
    }

    public static async Task ToggleSearchResultLayout(StackLayout layout)
    {
        layout.IsVisible = true;
    }

    /// <summary>
    /// Opacity is set to 0 before showing so that a layout hidden at full opacity does not flash.
    /// The fade-out is awaited so the layout is hidden only once it is transparent.
    /// </summary>
    public static async Task ToggleDownloadStatusPanel(StackLayout layout)
    {
        if (layout.IsVisible)
        {
            await layout.FadeTo(0, 500, Easing.CubicOut);
            layout.IsVisible = false;
        }
        else
        {
            layout.Opacity = 0;
            layout.IsVisible = true;
            layout.FadeTo(1, 500, Easing.CubicOut);
        }
    }

    /// <summary>
    /// The flag is static, so it is shared by every caller. While it is true, further
    /// ToggleReaderMenu calls return at once, so repeated taps cannot start overlapping slides.
    /// </summary>
    private static bool isReaderMenuAnimating = false; // Флаг для отслеживания состояния анимации
    public static async Task ToggleReaderMenu(StackLayout header, StackLayout footer)
    {
        if (isReaderMenuAnimating)
        {
            return; // Выход, если анимация уже выполняется
        }

        isReaderMenuAnimating = true; // Устанавливаем флаг, что анимация начата

        if (header.IsVisible)
        {
            header.TranslateTo(0, -60, 250, Easing.SinOut);
            await footer.TranslateTo(0, 60, 250, Easing.SinOut);
            header.IsVisible = false;
            footer.IsVisible = false;
        }
        else
        {
            header.IsVisible = true;
            footer.IsVisible = true;
            header.TranslateTo(0, 0, 250, Easing.SinOut);
            await footer.TranslateTo(0, 0, 250, Easing.SinOut);
        }

        isReaderMenuAnimating = false; // Сбрасываем флаг, когда анимация завершена
    }

    public static async Task ShowTitlePageBlocks(Frame block)
    {
        block.Scale = 1.3;
        block.FadeTo(1, 250, Easing.SinInOut);
        await block.ScaleTo(1, 250, Easing.SinInOut);
    }

    public static async Task ToggleTitleCardDescription(ScrollView description)
    {
        if (description.IsVisible)
        {
            description.FadeTo(0, 500, Easing.CubicOut);
            await description.TranslateTo(0, 50, 500, Easing.CubicOut);
            description.IsVisible = false;
        }
        else
        {
            // The view is placed 50 units lower and made transparent before it is shown, so it
            // rises and fades into its resting place.
            description.TranslationY = 50;
            description.Opacity = 0;
            description.IsVisible = true;
            description.FadeTo(1, 500, Easing.CubicOut);
            await description.TranslateTo(0, 0, 500, Easing.CubicOut);
        }
    }

    public static async Task ShowFolders(List<Button> folders)
    {
        // Each fade starts without waiting for the previous one, so all the buttons appear
        // together.
        foreach (Button folder in folders)
        {
            folder.Opacity = 0;
            folder.FadeTo(1, 250, Easing.CubicOut);
        }
    }

    public static async Task ToggleFullscreenCover(StackLayout layout, Microsoft.Maui.Controls.Image image)
    {
        if (layout.IsVisible)
        {
            layout.FadeTo(0, 250, Easing.CubicOut);
            await layout.TranslateTo(0, 500, 250, Easing.CubicOut);
            layout.IsVisible = false;
            // After the slide-out, the layout's offset and opacity and the image's zoom are reset.
            // The image is not left scaled, and the next opening starts from the values the show
            // branch sets.
            layout.TranslationY = 0;
            layout.Opacity = 1;
            image.ScaleX = 1;
            image.ScaleY = 1;
        }
        else
        {
            layout.TranslationY = 500;
            layout.Opacity = 0;
            layout.IsVisible = true;
            layout.FadeTo(1, 250, Easing.CubicOut);
            layout.TranslateTo(0, 0, 250, Easing.CubicOut);
        }
    }

    public static async Task ToggleLoadingScreen(StackLayout layout)
    {
        if (layout.IsVisible)
        {
            await layout.FadeTo(0, 50);
            layout.IsVisible = false;
            layout.Opacity = 1;
        }
        else
        {
            layout.Opacity = 0;
            layout.IsVisible = true;
            await layout.FadeTo(1, 50);
        }
    }
}
