/*
 * Lets the user search place names and pick one to add to or edit in the location list. Typing
 * three or more characters starts an asynchronous HTTP places query, and the XML reply is parsed
 * on a background thread before the result list is updated on the UI thread. Picking a result
 * copies its fields into editItem. Saving writes the mode and editItem into
 * PhoneApplicationService state and goes back. Cancel and the back key remove the mode key, so the
 * previous page treats the visit as abandoned.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Net;
using PhotoWeather.Classes;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace PhotoWeather
{
    public partial class AddEditWheather : PhoneApplicationPage
    {
        /// <summary>
        /// Latest parsed results; replaced as a whole on the UI thread.
        /// </summary>
        private List<FoundLocationItem> _found = new List<FoundLocationItem>();
        /// <summary>
        /// Request most recently sent, kept so that newer text can abort it.
        /// </summary>
        private HttpWebRequest searchRequest = null;

        /// <summary>
        /// Collects the chosen place and unit, and is handed back through application state on
        /// save.
        /// </summary>
        MyLocationItem editItem = new MyLocationItem();
        public AddEditWheather()
        {
            InitializeComponent();
        }
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // "-" in the selected-location box means nothing was picked, so saving does nothing.
            if (txtSelectedLocation.Text == "-")
            {
                return;
            }
            PhoneApplicationService.Current.State[Global.Aps_editMode] = currentMode;
            // Unit code is 0 when rbF is checked and 1 otherwise.
            editItem.UnitType = rbF.IsChecked.Value ? 0 : 1;
            PhoneApplicationService.Current.State[Global.Aps_editItem] = editItem;
            NavigationService.GoBack();
        }
        int currentMode;
        /// <summary>
        /// Any mode other than 0 is treated as edit. The value is kept in currentMode so that the
        /// save button passes the same mode back.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            int editMode = (int)PhoneApplicationService.Current.State[Global.Aps_editMode];
            if (editMode == 0) //Add
            {
                currentMode = 0;
                PageTitle.Text = "Add location";
            }
            else //Edit
            {
                currentMode = 1;
                PageTitle.Text = "Edit location";
            }
            base.OnNavigatedTo(e);
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            RemoveEditMode();
            NavigationService.GoBack();
        }

        /// <summary>
        /// Without the editMode key the list page adds nothing, so removing the key turns leaving
        /// this page into a cancel.
        /// </summary>
        private void RemoveEditMode()
        {
            if (PhoneApplicationService.Current.State.ContainsKey(Global.Aps_editMode))
            {
                PhoneApplicationService.Current.State.Remove(Global.Aps_editMode);
            }
        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            RemoveEditMode();
            base.OnBackKeyPress(e);
        }



        private void tbLocation_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Fewer than three characters, for example "Pa", starts no request.
            if(txtLocation.Text.Length<3)
            {
                return;
            }
            StartSearch();
          
        }

        private void StartSearch()
        {
            // Aborts the older request so its late reply cannot replace results for newer text;
            // any exception from aborting is ignored.
            if(searchRequest!=null)
            {
                try
                {
                    searchRequest.Abort();
                }
                catch (Exception)
                {
                }
            }
            var qs = txtLocation.Text.Trim();
            // Query text is escaped and followed by an encoded asterisk, asking for up to 20
            // matches in the long view.
            var url = "http://where.yahooapis.com/v1/places.q(" + Uri.EscapeUriString(qs) + "%2A);count=20?appid=" + Global.geoAppID + "&view=long";
            searchRequest = WebRequest.CreateHttp(url);
            searchRequest.Method = "GET";
            searchRequest.BeginGetResponse(AsyncSearch, searchRequest);
        }
        /// <summary>
        /// Runs on a background thread when the response arrives. An "error" root gives an empty
        /// list; otherwise each child element yields woeid, name, country and admin1. Any
        /// exception, including one from a missing child element, is swallowed and the shown list
        /// stays as it was.
        /// </summary>
        void AsyncSearch(IAsyncResult res)
        {
            HttpWebRequest request = res.AsyncState as HttpWebRequest;
            HttpWebResponse response = null;
            try
            {
                response = request.EndGetResponse(res) as HttpWebResponse;
                StreamReader reader = new StreamReader(response.GetResponseStream());
                string result = reader.ReadToEnd();
                List<FoundLocationItem> found = new List<FoundLocationItem>();
                var doc1 = XDocument.Parse(result);
                reader.Close();
                if (doc1.Root.Name.LocalName != "error")
                {
                    foreach (var el in doc1.Root.Elements())
                    {
                        var ns = el.GetDefaultNamespace();
                        var item = new FoundLocationItem();
                        item.LocationID = el.Element(ns + "woeid").Value;
                        item.LocationName = el.Element(ns + "name").Value;
                        item.LocationCountry = el.Element(ns + "country").Value;
                        item.LocationAdmin1 = el.Element(ns + "admin1").Value;
                        found.Add(item);
                    }
                }
                // ItemsSource may only be set on the UI thread, so the swap is posted through the
                // Dispatcher.
                this.Dispatcher.BeginInvoke(() =>
                    {
                        _found = found;
                        lbResult.ItemsSource = _found;
                    });
            }
            catch
            {
            }

        }

        private void lbResult_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (lbResult.SelectedItem != null)
            {
                FoundLocationItem selected = lbResult.SelectedItem as FoundLocationItem;
                editItem.LocationCountry = selected.LocationCountry;
                editItem.LocationID = selected.LocationID;
                editItem.LocationName = selected.LocationName;
                editItem.LocationAdmin1 = selected.LocationAdmin1;
                UpdateSelectedLocation();
            }
        }

        private void UpdateSelectedLocation()
        {
            // Displayed as "name, country, admin1", for example "Paris, France, Ile-de-France".
            txtSelectedLocation.Text = editItem.LocationName + ", " + editItem.LocationCountry + ", " + editItem.LocationAdmin1;
        }

    }
}
