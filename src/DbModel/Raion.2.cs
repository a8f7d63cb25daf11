/*
 * Raion at level 2, owned by a Region and holding Towns as its children. LoadRegion re-attaches it
 * to the region whose code shares its first two characters, or to null if none does. LoadTowns
 * fetches towns once through DbEngine and raises OnTownsLoaded, after the load or at once when
 * Towns is already set, but only if there is a subscriber. IsRegionsChild is set when
 * Town.LoadRegion wraps a region in a Stub raion.
 */
namespace CladrBrowser.DbModel
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Data;

    #endregion

    public class Raion : Kladr<IEntity, Town>
    {
        public bool IsRegionsChild { get; private set; }
        public Region Region => (Region)Owner;
        public List<Town> Towns => Children;

        public Raion(DataRow src, Region owner, bool isRegionsChild = false) : base(src, 2, owner)
        {
            IsRegionsChild = isRegionsChild;
        }

        public void LoadRegion()
        {
            string regCode = Code.Substring(0, 2);

            Region reg = DbEngine.Regions.Find(r => r.Code.Substring(0, 2) == regCode);

            UpdateOwner(reg);
        }

        #region OnTownsLoaded event

        public void LoadTowns()
        {
            if (Towns == null)
            {
                DbEngine.LoadTownsAsync(this, list =>
                {
                    Children = list;
                    if (HasLoadDataSubscriber)
                        OnTownsLoaded(this, new EventArgs());
                });
            }
            else
            {
                if (HasLoadDataSubscriber)
                    OnTownsLoaded(this, new EventArgs());
            }
        }

        public event EventHandler OnTownsLoaded;

        public override bool HasLoadDataSubscriber => OnTownsLoaded != null;

        #endregion
    }
}
