/*
 * A district of a region at level 2, whose children are towns; a stub raion instead shares its
 * region's Objects list. LoadTowns fills the list through DbEngine and raises OnTownsLoaded once
 * the towns are there. LoadRegion can attach the owning region from DbEngine.Regions after those
 * are loaded. IsRegionsChild is set when Town.LoadRegion wraps a region in a Stub raion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CladrBrowser.DbModel
{
    public class Raion : Kladr<Region, Town>
    {
        public bool IsRegionsChild { get; private set; }

        public Region Region
        {
            get { return Owner; }
        }

        public List<Town> Towns
        {
            get { return Children; }
        }

        public Raion(DataRow src, Region owner, bool isRegionsChild = false)
            : base(src, 2, owner)
        {
            IsRegionsChild = isRegionsChild;
            // Towns placed directly under the region thus become this stub's towns, with no query
            // of their own.
            Children = IsStub && Region != null ? Region.Objects : new List<Town>();
        }

        public void LoadTowns()
        {
            // When towns are already there, the event is raised at once on the calling thread;
            // otherwise it is raised from the load callback.
            if (Towns.Count > 0)
            {
                if (HasLoadDataSubscriber)
                    OnTownsLoaded(this, new EventArgs());
                return;
            }

            DbEngine.LoadTownsAsync(this,
                list =>
                {
                    if (HasLoadDataSubscriber)
                        OnTownsLoaded(this, new EventArgs());
                });
        }

        public event EventHandler OnTownsLoaded;
        public override bool HasLoadDataSubscriber { get { return OnTownsLoaded != null; } }

        public void LoadRegion()
        {
            // && binds tighter than ||, so this returns early when the region is already set and
            // has a row.
            if (IsEmpty || Code.Length < 2 || Region != null && !Region.IsEmpty)
                return;

            var regCode = Code.Substring(0, 2);

            var source = DbEngine.Regions.FirstOrDefault(r => r.Code.Substring(0, 2) == regCode);
            if (source == null)
                return;
            UpdateOwner(source);
        }

        public override string FullName
        {
            get
            {
                // Uses the name of the first abbreviation whose Socr is р-н. First throws
                // InvalidOperationException when Sokrs holds none, as when SOCRBASE is absent.
                return string.Format("{0} {1}", Name,
                    DbEngine.Sokrs.First(r => r.Socr == "р-н").Name.ToLower());
            }
        }
    }
}
