/*
 * Shows licence details. School, Expiry and Code read and write the matching text boxes directly,
 * and the single button hides the window and then calls ReturnAction if one is assigned.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ActivateSoftware;

public partial class LicenceWindow : Window
{
    public delegate Task ErrorShowDelegate(Window opener, string title, string message);

    public Action ReturnAction;

    /// <summary>
    /// The value is stored as given, with no formatting or checking.
    /// </summary>
    public string School
    {
        get => txtSchool.Text;
        set { txtSchool.Text = value; }
    }
    public string Expiry
    {
        get => txtExpiry.Text;
        set { txtExpiry.Text = value; }
    }
    public string Code
    {
        get => txtCode.Text;
        set { txtCode.Text = value; }
    }
    public LicenceWindow()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Hide();
        if (ReturnAction != null) ReturnAction();
    }

}
