/*
 * About page that shows the app version and links to Marketplace. On load it fills in the
 * executing assembly's version and shows the buy button only while Global.IsTrial is true. Its
 * buttons open Marketplace tasks for writing a review, for a publisher search limited to
 * applications, and for the app's detail page.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using PhotoWeather.Classes;
using Daltedor.Utils;


namespace PhotoWeather
{
    public partial class AboutBox : PhoneApplicationPage
    {
        public AboutBox()
        {
            InitializeComponent();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask task = new MarketplaceReviewTask();
            task.Show();
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceSearchTask task = new MarketplaceSearchTask();
            task.ContentType = MarketplaceContentType.Applications;
            task.SearchTerms = "Bluefinch Labs";
            task.Show();

        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            txtVersion.Text =
        "Version " + StaticHelper.GetAssemblyVersion(System.Reflection.Assembly.GetExecutingAssembly().FullName);
            // Visibility is set in both branches, so the result never depends on the button's
            // earlier state.
            if (Global.IsTrial)
            {
                btnBuy.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnBuy.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            // No ContentIdentifier is set, so the task opens the detail page of the current
            // application.
            var details = new MarketplaceDetailTask();
            details.Show();
        }
    }
}
