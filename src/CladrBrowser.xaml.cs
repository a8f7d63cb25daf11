/*
 * The main window: the region, raion, town and street pickers, each fed by the one above, and the
 * status classifier. At start it loads the regions into the region picker and, off the UI thread,
 * the list of all towns and cities.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using CladrBrowser.DbModel;
using XmlClassifier;

namespace Cladr
{
    public partial class CladrBrowser
    {
        /// <summary>
        /// True only while the window is shown in the XAML designer; the DbEngine loaders then
        /// read no tables.
        /// </summary>
        public static bool IsDesignTime { get; } = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public CladrBrowser()
        {
            InitializeComponent();
            Task.Run(() => DbEngine.LoadAllTownsAndCities(null));
        }

        private void RegionCtrl_OnInitialized(object sender, EventArgs e)
        {
            var regionCtrl = (global::CladrBrowser.LikeInputControl)sender;
            DbEngine.LoadRegionsAsync(list => regionCtrl.LoadRegions());
        }

        private void StatusCtrl_OnInitialized(object sender, EventArgs e)
        {
            ((global::CladrBrowser.XmlClassifier.XmlClassifier)sender).Items = Classifier.Load("Статус");
        }
    }
}
