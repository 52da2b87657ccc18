/*
 * A popup that shows an optional header, a message, an optional image and caller-supplied buttons,
 * and can close itself after a delay. Every supplied button also closes the popup when clicked.
 * With no buttons at all, the button row is hidden.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace cymedor;

public partial class NotificationPopup : Popup
{
    /// <summary>
    /// Kept in step with Opened and Closed so that the timed close skips a popup that is already
    /// closed.
    /// </summary>
    private bool isPopupOpen = false;

    public NotificationPopup(string header, string message, ImageSource imageSource = null, Button singleButton = null, List<Button> buttons = null, int duration = 0)
	{
		InitializeComponent();
        Opened += (s, e) => isPopupOpen = true;
        Closed += (s, e) => isPopupOpen = false;

        if (!string.IsNullOrEmpty(header))
        {
            this.header.Text = header;
        }
        else
        {
            this.header.IsVisible = false;
            this.message.HorizontalOptions = LayoutOptions.Center;
        }
        this.message.Text = message;
        image.Source = imageSource;

		if (singleButton != null)
        {
            singleButton.Margin = new Thickness(10, 5, 10, 0);
            singleButton.HorizontalOptions = LayoutOptions.FillAndExpand; singleButton.Clicked += (object sender, EventArgs e) => 
            {
                Close();
            };
            buttonsLayout.Add(singleButton);
        }
        if (buttons != null)
        {
            foreach (var button in buttons)
            {
                button.HorizontalOptions = LayoutOptions.FillAndExpand;
                button.Margin = new Thickness(5, 5, 5, 0);
                button.Clicked += (object sender, EventArgs e) => 
                {
                    Close();
                };
                buttonsLayout.Add(button);
            }
        }

        if (singleButton == null && buttons == null)
        {
            buttonsLayout.IsVisible = false;
        }

        // duration is in milliseconds. The delay's continuation runs off the UI thread, so Close
        // is sent to the main thread.
        if (duration > 0)
        {
            // Задержка для закрытия всплывашки
            Task.Delay(duration).ContinueWith(_ =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (isPopupOpen)
                    {
                        Close();
                    }
                });
            });
        }

        // если duration > 0, то выполняем таймер, который опустошает полоску прогресса, чтобы отобразить, сколько осталось времени до скрытия уведомления
        if (duration > 0)
        {
            // The progress bar moves to 0 over the same number of milliseconds as the close delay,
            // so it empties as the popup goes away.
            visibleTimeBar.ProgressTo(0, (uint)duration, Easing.Linear);
        }
    }
}
