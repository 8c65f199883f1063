/*
 * Yes/no dialog. The caller sets Title, Message and ReturnAction. Either button hides the window
 * rather than closing it, then passes true (Yes) or false (No) to ReturnAction if one is set.
 */
using System;
using System.Windows;

namespace ActivateSoftware;

public partial class ErrorConfirmWindow : Window
{
    public Action<bool> ReturnAction;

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
    public ErrorConfirmWindow()
    {
        InitializeComponent();
    }

    private void NoButton_Click(object sender, RoutedEventArgs e)
    {
        Hide();
        if (ReturnAction != null) ReturnAction(false);
    }

    private void YesButton_Click(object sender, RoutedEventArgs e)
    {
        Hide();
        if (ReturnAction != null) ReturnAction(true);
    }
}
