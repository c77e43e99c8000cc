/*
 * Shows the saved locations and adds or removes entries. The add button sets edit mode 0 in
 * application state and opens the add/edit page. When that page returns, OnNavigatedTo appends the
 * returned item in add mode, removes the mode key so it is not handled twice, and saves. Removal
 * asks for confirmation from a context menu and saves at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PhotoWeather.Classes;
using Microsoft.Phone.Shell;

namespace PhotoWeather
{
    public partial class MyLocations : PhoneApplicationPage
    {
        public MyLocations()
        {
            InitializeComponent();
        }
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            PhoneApplicationService.Current.State[Global.Aps_editMode] = 0;
            Dispatcher.BeginInvoke(() => NavigationService.Navigate(new Uri("/AddEditWheather.xaml", UriKind.Relative)));
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The key is absent after a cancel or back, so nothing is added; a returned mode other
            // than 0 leaves the list unchanged.
            if (PhoneApplicationService.Current.State.ContainsKey(Global.Aps_editMode))
            {
                var editMode = (int)PhoneApplicationService.Current.State[Global.Aps_editMode];
                var item = PhoneApplicationService.Current.State[Global.Aps_editItem] as MyLocationItem;
                if (editMode == 0) //Add
                {
                    AddNewItem(item);
                }
                PhoneApplicationService.Current.State.Remove(Global.Aps_editMode);
            }

            BindData();
            base.OnNavigatedTo(e);
        }
        private void BindData()
        {
            lbMyLocations.ItemsSource = Global.MyLocationsList;
        }
        private void AddNewItem(MyLocationItem item)
        {
            Global.MyLocationsList.Add(item);
            Global.SaveData();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the bound location; with no matching container
            // nothing happens.
            var container = lbMyLocations.ItemContainerGenerator.ContainerFromItem((sender as MenuItem).DataContext) as ListBoxItem;
            if (container == null)
            {
                return;
            }
            if (MessageBox.Show("Remove location from list?", "Confirmation", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Global.MyLocationsList.Remove(container.DataContext as MyLocationItem);
                Global.SaveData();
            }
        }
    }
}
