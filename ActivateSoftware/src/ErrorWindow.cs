/*
 * Single-button error dialog with a settable title and message. The button hides the window, which
 * keeps the instance reusable, then calls ReturnAction when one is assigned.
 */
using System;
using System.Windows;

namespace ActivateSoftware;

public partial class ErrorWindow : Window
{
    public Action ReturnAction;

    public string Title
    {
        get => lblTitle.Content.ToString();
        set { lblTitle.Content = value; }
    }
    public string Message
    {
        get => txtMessage.Text;
        set { txtMessage.Text = value; }
    }
    public ErrorWindow()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Hide();
        if (ReturnAction != null) ReturnAction();
    }
}
