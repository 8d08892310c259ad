/*
 * A modal dialog whose Navigator first shows a ServerListUserControl, which is given this dialog
 * so it can call SlideViewAsync and swap in other views with an animated slide.
 */
using CalmeRel.Controls;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Libraries.Services;
using CalmeRel.Repositories;
using CalmeRel.Views.UserControls;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TransitionEffects;

namespace CalmeRel.Views;

public partial class ServerModalDialog : ModalDialog
{
    public ServerListUserControl ServerListUserControlInstance;

    public ServerModalDialog()
    {
        InitializeComponent();
        DataContext = this;
        ServerListUserControlInstance = new ServerListUserControl(this);
        Navigator.Content = ServerListUserControlInstance;
    }


    /// <summary>
    /// Sets a 500 ms eased slide transition and replaces the Navigator content. The new view
    /// ignores input until the same 500 ms has passed. isBack false slides right-to-left, true
    /// slides left-to-right.
    /// </summary>
    public async Task SlideViewAsync(FrameworkElement view, bool isBack = false)
    {
        view.IsHitTestVisible = false;
        var transition = new SlideAndZoomTransition()
        {
            MinZoom = 1,
            StartSlideAt = 0.025,
            SlideDirection = isBack ? FlowDirection.LeftToRight : FlowDirection.RightToLeft,
            MinAlpha = 0
        };

        var ease = new System.Windows.Media.Animation.PowerEase();
        ease.EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut;
        Navigator.Easing = ease;
        Navigator.Duration = TimeSpan.FromMilliseconds(500);
        Navigator.Transition = transition;
        Navigator.Content = view;
        await Task.Delay(500);
        view.IsHitTestVisible = true;
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => this.Close();
}
