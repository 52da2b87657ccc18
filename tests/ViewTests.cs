/*
 * Checks views that the tests build themselves: NotificationPopup closing by button or by time,
 * NotifyManager adding a notice to a grid, the Animations toggles and the clamping of
 * PinchToZoomContainer. The popup and animation tests put their views on the shown page and
 * advance the phone's UI with Ui.Wait, so timed closing and animations can finish. The pinch test
 * lays out the container without a page and calls its handler directly.
 */
using CommunityToolkit.Maui.Views;
using cymedor;
using cymedor.Animator;
using Stubs;

namespace Tests;

public class ViewTests
{
    [Fact]
    public void PopupClosesByItsButtonsOrAfterItsDuration()
    {
        var device = PhoneRun.StartUser();
        int clicks = 0;
        var first = new Button { Text = "Первая" };
        first.Clicked += (sender, e) => clicks++;
        var popup = new NotificationPopup("Заголовок", "Текст", buttons: [first, new Button { Text = "Вторая" }]);
        device.Shown().ShowPopup(popup);
        // Both given buttons are placed in buttonsLayout.
        Assert.Equal(2, popup.FindByName<StackLayout>("buttonsLayout").Count);

        // Tapping a button runs its own handler once and also closes the popup.
        device.Tap(first);
        Assert.Equal(1, clicks);
        Assert.Empty(Screen.Popups);

        // A null header and no buttons hide both parts; after a 500 ms duration and a one-second
        // wait the popup is closed and its time bar is at 0.
        var timed = new NotificationPopup(null, "Скоро исчезнет", duration: 500);
        device.Shown().ShowPopup(timed);
        Assert.False(timed.FindByName<Label>("header").IsVisible);
        Assert.False(timed.FindByName<StackLayout>("buttonsLayout").IsVisible);
        device.Ui.Wait(TimeSpan.FromSeconds(1));
        Assert.Empty(Screen.Popups);
        Assert.Equal(0, timed.FindByName<ProgressBar>("visibleTimeBar").Progress);
    }

    [Fact]
    public void NotifyIsAddedToTheGridInTheThemeColour()
    {
        PhoneRun.StartUser();
        var grid = new Grid();

        NotifyManager.SendNotify(grid, new Notify { header = "Заголовок", message = "Текст" });

        var notify = Assert.IsType<Border>(Assert.Single(grid.Children));
        Assert.Equal(["Заголовок", "Текст"], notify.All<Label>().Select(label => label.Text));
        // The notice background is the same colour as the default Halo resource.
        Assert.Equal(Color.FromArgb("#180B28"), ((StackLayout)notify.Content).BackgroundColor);
    }

    [Fact]
    public void AnimationsShowAndHideViews()
    {
        var device = PhoneRun.StartUser();
        var page = (ContentPage)device.Shown();
        var loading = new StackLayout { IsVisible = false };
        var cover = new StackLayout { IsVisible = false };
        var image = new Image { Scale = 3 };
        var header = new StackLayout();
        var footer = new StackLayout();
        page.Content = new VerticalStackLayout { loading, cover, image, header, footer };

        // Each animation must end within 0.7 seconds of UI time.
        void Run(Func<Task> animation)
        {
            var task = animation();
            device.Ui.Wait(TimeSpan.FromSeconds(0.7));
            Assert.True(task.IsCompletedSuccessfully);
        }

        Run(() => Animations.ToggleLoadingScreen(loading));
        Assert.True(loading.IsVisible);
        Assert.Equal(1, loading.Opacity);
        Run(() => Animations.ToggleLoadingScreen(loading));
        Assert.False(loading.IsVisible);
        // Opacity is 1 after both showing and hiding.
        Assert.Equal(1, loading.Opacity);

        Run(() => Animations.ToggleFullscreenCover(cover, image));
        Assert.True(cover.IsVisible);
        Assert.Equal(0, cover.TranslationY);
        Run(() => Animations.ToggleFullscreenCover(cover, image));
        Assert.False(cover.IsVisible);
        // Hiding the cover resets the image's scale from 3 to 1.
        Assert.Equal(1, image.ScaleX);

        Run(() => Animations.ToggleReaderMenu(header, footer));
        // The reader menu starts visible, so the first toggle hides the header and the footer.
        Assert.False(header.IsVisible || footer.IsVisible);
        Run(() => Animations.ToggleReaderMenu(header, footer));
        Assert.True(header.IsVisible && footer.IsVisible);
        Assert.Equal(0, footer.TranslationY);
    }

    [Fact]
    public void PinchZoomKeepsTheContentInsideTheContainer()
    {
        var image = new Image();
        var container = new PinchToZoomContainer { Content = image };
        container.Layout(new Rect(0, 0, 300, 400));
        // Both are given a 300 by 400 size, so the container has bounds to clamp against.
        image.Layout(new Rect(0, 0, 300, 400));
        void Pinch(GestureStatus status, double scale, double x = 1, double y = 1) =>
            container.OnPinchUpdated(container, new PinchGestureUpdatedEventArgs(status, scale, new Point(x, y)));

        Pinch(GestureStatus.Started, 1);
        Pinch(GestureStatus.Running, 2);
        Pinch(GestureStatus.Completed, 1);
        Assert.Equal(2, image.Scale);
        // The scale origin (1, 1) is the content's bottom-right corner, so a 2x zoom there shifts
        // the image by (2 - 1) × 300 = 300 to the left and (2 - 1) × 400 = 400 up.
        Assert.Equal(-300, image.TranslationX);
        Assert.Equal(-400, image.TranslationY);

        Pinch(GestureStatus.Started, 1);
        // Pinching down to 0.2 is clamped: the scale stays at 1 and both translations return to 0.
        Pinch(GestureStatus.Running, 0.2);
        Assert.Equal(1, image.Scale);
        Assert.Equal(0, image.TranslationX);
        Assert.Equal(0, image.TranslationY);
    }
}
