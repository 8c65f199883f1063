/*
 * Loading window whose width and height the caller sets through SetSize, in WPF device-independent
 * units.
 */
using System.Windows;

namespace ActivateSoftware;

public partial class Loading : Window
{ 
    public Loading()
    {
        InitializeComponent();
    }

    public void SetSize(double width, double height)
    {
        this.Width = width;
        this.Height = height;
    }
}
