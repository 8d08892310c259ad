/*
 * Lists the plans from the plan repository for purchase or recharge, and slides back to the page
 * that opened it. The list is rebuilt in full on load and whenever the repository reports its
 * collection changed. Each plan item is built with the page's State.
 */
using CalmeRel.Models.ViewModels;
using CalmeRel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages;

/// <summary>
/// Interaction logic for PlansPage.xaml
/// </summary>
public partial class PlansPage : UserControl
{
    public PlansPageState State { get; set; }
    private readonly IPlanRepository _planRepository;
    /// <summary>
    /// The page to slide back to.
    /// </summary>
    FrameworkElement _previousPage;
    public PlansPage(FrameworkElement previousPage, PlansPageState state = PlansPageState.Purchase)
    {
        _previousPage = previousPage;
        PlanItems = new ObservableCollection<PlanViewModel>();
        _planRepository = App.ServiceProvider.GetService<IPlanRepository>();
        _planRepository.OnCollectionUpdated += PlanRepository_OnCollectionUpdated;
        State = state;
        InitializeComponent();
        DataContext = this;
    }

    private void PlanRepository_OnCollectionUpdated()
    {
        ReInitialize();
    }

    private void ReInitialize()
    {
        // Clearing first means each rebuild replaces the list, so repeated updates don't leave
        // duplicate items.
        PlanItems.Clear();
        var plans = _planRepository.All().ToList();
        foreach (var plan in plans)
        {
            var planItem = new PlanViewModel(plan, State);
            PlanItems.Add(planItem);
        }
    }

    public ObservableCollection<PlanViewModel> PlanItems { get; set; }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ReInitialize();
    }
    private async void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        // The menu hides the window's close button while it is shown, so returning to it hides the
        // button again.
        if (_previousPage is MenuPage)
        {
            MainWindow.HideCloseButton();
        }
        await MainWindow.SlideViewAsync(_previousPage, true);
    }
}
