/*
 * Code-behind for a plain user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalmeRel.Views.Pages;

/// <summary>
/// Interaction logic for BasePage.xaml
/// </summary>
public partial class BasePage : UserControl
{
    
    
    public BasePage()
    {
        InitializeComponent();
        
    }

    private void button_Click(object sender, RoutedEventArgs e)
    {
       
    }
}
