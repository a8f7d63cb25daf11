/*
 * Reads the classifier's dBase tables through the ODBC dBase driver and turns their rows into
 * SokrBase, Region, Raion, Town and Street objects, one level at a time. Each query opens its own
 * connection. Most loaders return an empty list in design mode or when the table file is absent.
 * Otherwise they reuse results already cached, either in static lists or in the parent entity's
 * own child lists. Callers drill down by passing an object from one loader's result to the next
 * loader. The Async variants run the same loader on a thread-pool thread and hand its list to the
 * callback on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using CladrBrowser.Annotations;

namespace CladrBrowser.DbModel
{
    public sealed class DbEngine : INotifyPropertyChanged
    {
        private static readonly string DbfPath;
        private static readonly string PathToSOCRBASE;
        private static readonly string PathToKLADR;
        private static readonly string PathToSTREET;
        private static readonly string PathToDOMA;

        /// <summary>
        /// Created on first read of Singletone. The instance carries only the IsTownRegionsLoaded
        /// change notification, while all loaders are static.
        /// </summary>
        private static DbEngine _singletone;
        public static DbEngine Singletone
        {
            get { return _singletone ?? (_singletone = new DbEngine()); }
        }

        public static event EventHandler RegionsLoaded;
        public static event EventHandler TownsLoaded;
        public static event EventHandler TownRegionsLoaded;

        private bool _isTownRegionsLoaded;
        public bool IsTownRegionsLoaded
        {
            get { return _isTownRegionsLoaded; }
            private set
            {
                _isTownRegionsLoaded = value;
                OnPropertyChanged("IsTownRegionsLoaded");
            }
        }

        /// <summary>
        /// Gives callers access to the instance flag without going through the singleton
        /// themselves.
        /// </summary>
        public static bool GetIsTownRegionsLoaded()
        {
            return Singletone.IsTownRegionsLoaded;
        }


        /// <summary>
        /// LoadAllTownsAndCities returns this as-is whenever it is non-null.
        /// </summary>
        private static List<Town> _allTownsAndCities;
        public static List<Town> AllTownsAndCities
        {
            get
            {
                return _allTownsAndCities;
            }
        }


        private static readonly object _sokrSync;

        /// <summary>
        /// The locks must exist before any loader runs. _regions starts as an empty list, not null,
        /// so LoadRegions decides whether it has cached data by Count. The tables lie in the folder
        /// that the DbfPath setting names, relative to the program's folder.
        /// </summary>
        static DbEngine()
        {
            DbfPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DbfPath"]);
            PathToSOCRBASE = Path.Combine(DbfPath, "SOCRBASE.DBF");
            PathToKLADR = Path.Combine(DbfPath, "KLADR.DBF");
            PathToSTREET = Path.Combine(DbfPath, "STREET.DBF");
            PathToDOMA = Path.Combine(DbfPath, "DOMA.DBF");
            _sokrSync = new object();
            _regSync = new object();
            _regions = new List<Region>();
        }

        private static List<SokrBase> _sokrs;
        /// <summary>
        /// This property stores whatever LoadSokrBase returns, including the empty list produced in
        /// design mode or when SOCRBASE is missing, so later reads don't query again.
        /// </summary>
        public static List<SokrBase> Sokrs
        {
            get
            {
                return _sokrs ?? (_sokrs = LoadSokrBase());
            }
        }

        /// <summary>
        /// Reads the whole abbreviation table once. The null check inside the lock makes concurrent
        /// first callers wait, then share one list instead of querying twice.
        /// </summary>
        public static List<SokrBase> LoadSokrBase()
        {
            lock (_sokrSync)
            {
                if (Cladr.CladrBrowser.IsDesignTime || !File.Exists(PathToSOCRBASE))
                    return new List<SokrBase>();

                if (_sokrs != null)
                    return _sokrs;

                // Dbq names the folder, and the dBase driver addresses each .dbf file in it as a
                // table by name, as SOCRBASE here.
                using (var db = new OdbcConnection("Driver={Microsoft dBase Driver (*.dbf)};Dbq=" + DbfPath))
                {
                    using (var cmd = db.CreateCommand())
                    {
                        db.Open();
                        cmd.CommandText = "SELECT * FROM [SOCRBASE]";

                        var tbl = new DataTable();
                        tbl.Load(cmd.ExecuteReader());

                        _sokrs = tbl.Rows.OfType<DataRow>().Select(r => new SokrBase(r)).ToList();
                        return _sokrs;
                    }
                }
            }
        }

        public static void LoadSokrBaseAsync(Action<List<SokrBase>> callback)
        {
            Func<object, List<SokrBase>> loader = (o) => LoadSokrBase();
            RunWorkerAsync(loader, null, callback);
        }

        private static readonly object _regSync;
        private static List<Region> _regions;
        public static List<Region> Regions
        {
            get { return _regions; }
        }

        /// <summary>
        /// A region row has a 13-character code with only the two leading digits set and zeros in
        /// the next nine; the last two may be anything, and the Actual filter then keeps only rows
        /// ending in 00. An empty result leaves Count at zero, so the next call queries again.
        /// </summary>
        public static List<Region> LoadRegions()
        {
            lock (_regSync)
            {
                if (Cladr.CladrBrowser.IsDesignTime || !File.Exists(PathToKLADR))
                    return new List<Region>();

                if (_regions != null && _regions.Count > 0)
                    return _regions;

                using (var db = new OdbcConnection("Driver={Microsoft dBase Driver (*.dbf)};Dbq=" + DbfPath))
                {
                    using (var cmd = db.CreateCommand())
                    {
                        db.Open();
                        cmd.CommandText = "SELECT * FROM [KLADR] WHERE [CODE]  like '__000000000__'";

                        var tbl = new DataTable();
                        tbl.Load(cmd.ExecuteReader());
                        
                        _regions = tbl.Rows.OfType<DataRow>().Select(r => new Region(r)).Where(r => r.Actual).ToList();
                        return _regions;
                    }
                }
            }
        }

        public static void LoadRegionsAsync(Action<List<Region>> callback)
        {
            Func<object, List<Region>> loader = (o) => LoadRegions();
            RunWorkerAsync(loader, null, callback);
        }

        /// <summary>
        /// Splits one region's rows into raions and towns that sit directly under the region,
        /// stores both on the region and returns the raions. For region 77 the patterns are
        /// 77___000000__ (any digits in positions 3–5, zeros after), 77000________ (000 in
        /// positions 3–5) and 77000000000__. The last one is the region's own row, which the NOT
        /// clause drops unless its SOCR is г.
        /// </summary>
        public static List<Raion> LoadRaionsAndCities(Region region)
        {
            if (region == null || Cladr.CladrBrowser.IsDesignTime || !File.Exists(PathToKLADR))
                return new List<Raion>();
                
            // A region counts as loaded once it has any direct object or more than one raion.
            // Otherwise both lists are cleared, so the rows added below don't pile onto what they
            // held.
            if(region.Objects.Count > 0 || region.Raions.Count > 1)
                return region.Raions;

            region.Objects.Clear();
            region.Raions.Clear();

            using (var db = new OdbcConnection("Driver={Microsoft dBase Driver (*.dbf)};Dbq=" + DbfPath))
            {
                using (var cmd = db.CreateCommand())
                {
                    db.Open();
                    cmd.CommandText =
                        "SELECT * FROM [KLADR] WHERE " +
                        "   ([CODE] like ? OR" +
                        "          [CODE] like ?) AND" +
                        "       (NOT ([CODE] like ?) OR" +
                        "        ([SOCR] = 'г')" +
                        "                   )";
                    var regCode = region.Code.Substring(0, 2);
                    // ODBC parameters are positional ? markers, so these values must be added in
                    // the order the patterns appear; the @ names play no part in matching.
                    cmd.Parameters.AddWithValue("@raions", regCode + "___000000__");
                    cmd.Parameters.AddWithValue("@cities", regCode + "000________");
                    cmd.Parameters.AddWithValue("@region", regCode + "000000000__");

                    var tbl = new DataTable();
                    tbl.Load(cmd.ExecuteReader());
                        
                    tbl.Rows.OfType<DataRow>().ToList().ForEach(r =>
                    {
                        var code = r.Field<string>("CODE");
                        // Rows whose last two code digits aren't 00 are skipped, the same rule
                        // DbEntity.Actual applies.
                        if (code.Substring(code.Length - 2) != "00")
                            return;

                        // 000 in positions 3–5 means the row hangs directly off the region:
                        // 7700000100000 becomes a level-3 Town, while 7700100000000 becomes a
                        // Raion. Each such Town gets a new stub Raion whose Towns list is
                        // region.Objects.
                        if (code.Substring(2, 3) == "000")
                        {
                            region.Objects.Add(new Town(r, 3, new Raion(DbEntity.Stub, region), false));
                            return;
                        }
                        region.Raions.Add(new Raion(r, region));
                    });

                    return region.Raions;
                }
            }
        }

        public static void LoadRaionsAndCitiesAsync(Region region, Action<List<Raion>> callback)
        {
            RunWorkerAsync(LoadRaionsAndCities, region, callback);
        }

        /// <summary>
        /// A raion that already has towns returns them without a query; for a stub raion that list
        /// is region.Objects. Otherwise the first five code characters form the prefix. For 77001
        /// every 77001________ row is read except 77001000000__, the raion's own row. Inactive
        /// towns are dropped and the rest are appended to raion.Towns, which is also the returned
        /// list. A stub code has STUB: stripped first.
        /// </summary>
        public static List<Town> LoadTowns(Raion raion)
        {
            if (raion == null || Cladr.CladrBrowser.IsDesignTime || !File.Exists(PathToKLADR))
                return new List<Town>();

            if (raion.Towns != null && raion.Towns.Count > 0)
                return raion.Towns;

            using (var db = new OdbcConnection("Driver={Microsoft dBase Driver (*.dbf)};Dbq=" + DbfPath))
            {
                using (var cmd = db.CreateCommand())
                {
                    db.Open();

                    cmd.CommandText =
                        "SELECT * FROM [KLADR] WHERE " +
                        "    [CODE] like ?" +
                        "             AND NOT ([CODE] like ?)";
                    var raionCode = raion.Code.Replace("STUB:", "").Substring(0, 5);
                    cmd.Parameters.AddWithValue("@towns", raionCode + "________");
                    cmd.Parameters.AddWithValue("@raion", raionCode + "000000__");

                    var tbl = new DataTable();
                    tbl.Load(cmd.ExecuteReader());

                    tbl.Rows.OfType<DataRow>().ToList().ForEach(r =>
                    {
                        var twn = new Town(r, 4, raion, true);
                        if (!twn.Actual)
                            return;
                        raion.Towns.Add(twn);
                    });
                    return raion.Towns;
                }
            }
        }

        public static void LoadTownsAsync(Raion raion, Action<List<Town>> callback)
        {
            RunWorkerAsync(LoadTowns, raion, callback);
        }

        /// <summary>
        /// Returns every KLADR row except those with the listed abbreviations, as level-0 Towns
        /// that pass the Actual check. Unlike the other loaders, it throws FileNotFoundException
        /// when KLADR is absent and does not check design mode.
        /// </summary>
        public static List<Town> LoadAllTownsAndCities(IEntity stub)
        {
            if (AllTownsAndCities != null)
                return AllTownsAndCities;

            if (!File.Exists(PathToKLADR))
                throw new FileNotFoundException("Файл не найден", PathToKLADR);

            using (var db = new OdbcConnection("Driver={Microsoft dBase Driver (*.dbf)};Dbq=" + DbfPath))
            {
                using (var cmd = db.CreateCommand())
                {
                    db.Open();

                    cmd.CommandText =
                        "SELECT * FROM [KLADR] WHERE " +
                        " NOT ([SOCR] = 'АО' OR [SOCR] = 'Аобл' OR [SOCR] = 'Респ' OR [SOCR] = 'край' OR [SOCR] = 'обл' OR " +
                        " [SOCR] = 'округ' OR [SOCR] = 'АО' OR [SOCR] = 'р-н' OR [SOCR] = 'волость')";

                    var tbl = new DataTable();
                    tbl.Load(cmd.ExecuteReader());

                    return _allTownsAndCities = tbl.Rows.OfType<DataRow>().Select(r => new Town(r, 0)).Where(r => r.Actual).ToList();
                }
            }
        }

        /// <summary>
        /// Streets already held by the town are returned without a query.
        /// </summary>
        public static List<Street> LoadStreets(Town town)
        {
            if (town == null || Cladr.CladrBrowser.IsDesignTime || !File.Exists(PathToSTREET))
                return new List<Street>();

            if (town.Streets != null)
                return town.Streets;

            // If the code from its ninth character on is a number above zero, the town gets no
            // streets. Otherwise every STREET row whose code starts with the town's first eight
            // characters is read. Example: code 77000000000 gives ext 000, n 0 and the pattern
            // 77000000_________ (17 characters), while 77000000001 gives n 1 and an empty list.
            var ext = town.Code.Substring(8);
            int n;
            if (int.TryParse(ext, out n) && n > 0)
                return new List<Street>();

            using (var db = new OdbcConnection("Driver={Microsoft dBase Driver (*.dbf)};Dbq=" + DbfPath))
            {
                using (var cmd = db.CreateCommand())
                {
                    db.Open();

                    cmd.CommandText =
                        "SELECT * FROM [STREET] WHERE " +
                        "    [CODE] like ? ";
                    cmd.Parameters.AddWithValue("@streets", town.Code.Substring(0, 8) + "_________");

                    var tbl = new DataTable();
                    tbl.Load(cmd.ExecuteReader());

                    return tbl.Rows.OfType<DataRow>().Select(r => new Street(r, town)).Where(s => s.Actual).ToList();
                }
            }
        }

        public static void LoadStreetsAsync(Town town, Action<List<Street>> callback)
        {
            RunWorkerAsync(LoadStreets, town, callback);
        }

        /// <summary>
        /// The loader runs on a pool thread, then Dispatcher.Invoke runs the callback on the UI
        /// thread and blocks the worker until it returns. An exception from the loader is shown to
        /// the user on the UI thread, and the callback then gets an empty list, as for an absent
        /// table. Application.Current must exist when the loader finishes.
        /// </summary>
        private static void RunWorkerAsync<TSrc, TRes>(Func<TSrc, List<TRes>> loader, TSrc arg, Action<List<TRes>> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<TRes> result;
                try
                {
                    result = loader(arg);
                }
                catch (Exception e)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => MessageBox.Show(e.Message)));
                    result = new List<TRes>();
                }
                Application.Current.Dispatcher.Invoke(callback, result);
            }); 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call can't cause a null call.
            var handler = PropertyChanged;
            if (handler != null) 
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
