/*
 * Shows FlyoutItem in a separate borderless Window placed next to TargetItem, or next to the
 * Flyout's own window when there is no target. IsOpen drives SetWindowVisibility through its
 * change callback, and OpenCommand toggles IsOpen. ShowFlyout and HideFlyout change visibility
 * without touching IsOpen. _ValidateWindow builds the popup window when needed and binds its
 * content to FlyoutItem. Closing that window sets IsOpen back to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Shell;

using System.Diagnostics.CodeAnalysis;

namespace SyriNex.WPF;

/// <summary>
/// A child written inside the Flyout element in XAML is assigned to FlyoutItem.
/// </summary>
[ContentProperty("FlyoutItem")]
public class Flyout : FrameworkElement
{
    public static DependencyProperty FlyoutItemProperty = DependencyProperty.Register(nameof(FlyoutItem), typeof (FrameworkElement), typeof(Flyout));
    public static DependencyProperty TargetItemProperty = DependencyProperty.Register(nameof(TargetItem), typeof (FrameworkElement), typeof(Flyout));
    public static DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof (bool), typeof(Flyout), new PropertyMetadata(false, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
    {
        if (d is Flyout flyout && e.NewValue is bool isOpen)
        {
            flyout.SetWindowVisibility(isOpen);
        }
    }));
    public static DependencyProperty OpenCommandProperty = DependencyProperty.Register(nameof(OpenCommand), typeof (CryCommand), typeof(Flyout));

    public FrameworkElement FlyoutItem { get => (FrameworkElement)GetValue(FlyoutItemProperty); set => SetValue(FlyoutItemProperty, value); }
    public FrameworkElement TargetItem { get => (FrameworkElement)GetValue(TargetItemProperty); set => SetValue(TargetItemProperty, value); }
    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public CryCommand? OpenCommand { get => (CryCommand?)GetValue(OpenCommandProperty); set => SetValue(OpenCommandProperty, value); }

    private Window _window;

    public Flyout()
    {
        Loaded += Flyout_Loaded;
        // The command only flips IsOpen, and its second delegate returns true in every case; the
        // IsOpen callback does the showing and hiding.
        OpenCommand = new CryCommand(param =>
        {
            IsOpen = !IsOpen;
        }, () => true);
    }

    private void Flyout_Loaded(object sender, RoutedEventArgs e)
    {
        _ValidateWindow();
    }

    public void ShowFlyout()
    {
        SetWindowVisibility(true);
    }

    public void HideFlyout()
    {
        SetWindowVisibility(false);
    }

    private void SetWindowVisibility(bool isVisible)
    {
        _ValidateWindow();

        // The IsVisible checks make repeated calls with the same value do nothing, so position is
        // computed only when the window goes from hidden to shown.
        if (isVisible && !_window.IsVisible)
        {
            _window.Show();

            // Positioning comes after Show because the window sizes to its content, and the
            // ActualWidth used for centering is measured only then.
            _SetShortMenuSizeAndPosition();
        }
        else if (!isVisible && _window.IsVisible)
        {
            _window.Hide();
        }
    }

    private void _SetShortMenuSizeAndPosition()
    {
        _ValidateWindow();

        Window targetWindow;
        Point TargetTranslatePoint;
        double WidthToDoMove = 0;
        if (TargetItem != null)
        {
            targetWindow = Window.GetWindow(TargetItem);
            // Translating (0,0) from the window into the target gives the target's offset negated.
            // A target at (200, 50) inside the client area yields (-200, -50).
            TargetTranslatePoint = targetWindow.TranslatePoint(new Point(0, 0), TargetItem);
            WidthToDoMove = TargetItem.ActualWidth * 0.5;
        }
        else
        {
            targetWindow = Window.GetWindow(this);
            TargetTranslatePoint = new Point(0, 0);
        }

        // The flyout is centered under the target. For example, Left 100, target x 200, target
        // width 80 and flyout width 300 give 100 + 200 - 150 + 40 = 190, which puts its center at
        // 340, the target's center.
        _window.Left = targetWindow.Left - TargetTranslatePoint.X - _window.ActualWidth * 0.5 + WidthToDoMove;
        WindowChrome? chrome = WindowChrome.GetWindowChrome(targetWindow);
        double offsetToDoMove;
        // Left and Top are outer window coordinates while the target offset is client-relative, so
        // the caption and frame heights are added. A WindowChrome supplies its own caption height
        // instead.
        if (chrome == null)
        {
            offsetToDoMove = SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight;
            if (targetWindow.ResizeMode == ResizeMode.CanResize)
                offsetToDoMove += SystemParameters.ResizeFrameVerticalBorderWidth;
        }
        else
            offsetToDoMove = chrome.CaptionHeight;

        // Highest Y Value: Top of Active Window - Top of Window
        //                  Top of Active Window - Top of Outside Item + Outside Item Height
        offsetToDoMove += targetWindow.Top - TargetTranslatePoint.Y + (TargetItem != null ? TargetItem.ActualHeight : 0);

        // Here we will check if the value to move it up isn't too large, so it wont go over the window Y and out of the screen
        if (-TargetTranslatePoint.Y > targetWindow.ActualHeight * 0.5)
        {
            offsetToDoMove -= _window.ActualHeight + (TargetItem != null ? TargetItem.ActualHeight : 0);
            _window.MaxHeight = -TargetTranslatePoint.Y;
        }
        else
        {
            double DragBarHeight = 0;
            if (targetWindow.WindowStyle == WindowStyle.SingleBorderWindow || targetWindow.WindowStyle == WindowStyle.ThreeDBorderWindow || targetWindow.WindowStyle == WindowStyle.ToolWindow)
                DragBarHeight = SystemParameters.WindowNonClientFrameThickness.Top + SystemParameters.WindowResizeBorderThickness.Top;

            // Otherwise MaxHeight is the space below the target. For example, window height 600,
            // target y 100 and target height 30 give 470, minus the drag bar height.
            _window.MaxHeight = (targetWindow.ActualHeight - -TargetTranslatePoint.Y - (TargetItem != null ? TargetItem.ActualHeight : 0))
                - DragBarHeight;
        }


        _window.Top = offsetToDoMove;
    }

    [MemberNotNull(nameof(_window))]
    private void _ValidateWindow()
    {
        // An existing window is reused only while it is loaded; otherwise a new one is built and
        // replaces the field.
        if (_window != null && _window.IsLoaded) return;

        _window = new Window()
        {
            MinWidth = 300,
            MaxWidth = 450,
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false
        };
        // The Closed handler keeps IsOpen in step when the popup window is closed directly.
        _window.Closed += _window_Closed;
        _window.Style = SyriNex.WPF.Styles.StyleLoaderHelper.GetStyle("Flyout", "FlyoutStyle");
        _window.ApplyTemplate();

        var binder = new Binding()
        {
            Source = this,
            Path = new PropertyPath(nameof(FlyoutItem))
        };
        // The binding keeps the window content in step with later changes to FlyoutItem.
        _window.SetBinding(ContentControl.ContentProperty, binder);
    }

    private void _window_Closed(object? sender, EventArgs e)
    {
        if (sender is not Window window) return;

        // Unsubscribing drops the closed window's reference to this Flyout before IsOpen is reset.
        window.Closed -= _window_Closed;
        IsOpen = false;
    }
}
