/*
 * Lets the user choose or clear a from/to date range and hands control back through ReturnAction.
 * The window only hides when closed, and it turns the loading indicator off each time it is shown.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Windows;
using ActivateSoftware.Tools;

namespace ActivateSoftware
{
    /// <summary>
    /// Interaction logic for SelectDateRange.xaml
    /// </summary>
    public partial class SelectDateRange : Window
    {
        public App.SetLoadingDelegate Loading;
        public Action ReturnAction;
        [SupportedOSPlatform("windows")]
        public SelectDateRange()
        {
            InitializeComponent();
            this.IsVisibleChanged += SelectDateRange_IsVisibleChanged;
        }

        [SupportedOSPlatform("windows")]
        private void SelectDateRange_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
                Loading.Invoke(this, false);
        }
        private void btnApplyDateRange_Click(object sender, RoutedEventArgs e)
        {
            // A comparison of nullable dates is false when either date is unset, so a range with
            // an open end is accepted. Only a To date earlier than the From date is rejected.
            if (dtpToDate.SelectedDate < dtpFromDate.SelectedDate)
            {
                MessageBox.Show("Please select correct date");
            }
            else
            {
                ReturnAction?.Invoke();
            }
        }
        private void btnClearDateRange_Click(object sender, RoutedEventArgs e)
        {
            // Both pickers are emptied before ReturnAction runs, so it sees no range.
            dtpFromDate.SelectedDate = null;
            dtpToDate.SelectedDate = null;
            ReturnAction?.Invoke();
        }
        #region Disable Window Closing

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        #endregion

    }


}
