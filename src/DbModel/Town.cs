/*
 * Town at a given level, owned by a Raion and holding Streets as its children. Its owners are
 * worked out from the code: the first two characters pick the region and the first five pick a
 * raion. InRaion is true for a town in a raion, false for one directly in the region, and null
 * while unknown. Streets load lazily and OnStreetsLoaded announces them.
 */
namespace CladrBrowser.DbModel
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    #endregion

    public class Town : Kladr<IEntity, Street>
    {
        #region Свойства

        public Region Region
        {
            get
            {
                if (Raion == null || Raion.Region == null)
                {
                    LoadRegion();
                }
                return Raion?.Region;
            }
        }

        public Raion Raion => Owner as Raion;

        public List<Street> Streets => Children;

        public bool? InRaion { get; private set; }

        #endregion

        public Town(DataRow src, int level, IEntity owner = null, bool? inRaion = null) : base(src, level, owner)
        {
            InRaion = inRaion;
        }

        public override void Invalidate()
        {
            base.Invalidate();

            // Reloading applies when placement is unknown, or when the town sits in a Stub raion
            // of a region whose raions are all Stub. InRaion is reset so that LoadRaion does not
            // return early.
            if (InRaion == null || (InRaion == true && Raion.IsStub && Raion.Region.Raions.All(r => r.IsStub)))
            {
                DbEngine.LoadRaionsAndCities(Region);
                InRaion = null;
                LoadRaion();
            }

            LoadStreets();
        }

        public void LoadRegion()
        {
            string regCode = Code.Substring(0, 2);

            Region reg = DbEngine.Regions.FirstOrDefault(r => r.Code.Substring(0, 2) == regCode);

            // The region is wrapped in a Stub raion flagged as the region's child. If no region
            // code matches, that raion's region is null.
            UpdateOwner(new Raion(DbEntity.Stub, reg, isRegionsChild: true));
        }

        public void LoadRaion()
        {
            if (Raion != null && InRaion != null) { return; }

            Region reg = Region;

            if (reg == null) { return; }

            if (reg.Objects.Count == 0)
            {
                DbEngine.LoadRaionsAndCities(reg);
            }

            // A town found among the region's Objects belongs to the region directly and keeps its
            // current owner.
            if (reg.Objects.Any(o => o.Code == Code))
            {
                InRaion = false;
                return;
            }

            InRaion = true;

            string raiCode = Code.Substring(0, 5);

            // Falls back to a Stub raion when no raion shares the five-character prefix.
            Raion rai = reg.Raions.FirstOrDefault(r => r.Code.Length >= 5 && r.Code.Substring(0, 5) == raiCode)
                        ?? new Raion(DbEntity.Stub, Region);

            UpdateOwner(rai);
        }

        #region OnStreetsLoaded event

        public void LoadStreets()
        {
            if (Streets == null)
            {
                int num;
                // A code whose tail from index 8 has a nonzero value gets an empty street list
                // without a database call. For example, "0100" trims to "100", which parses and is
                // positive, while "0000" trims to an empty string, fails to parse and leads to the
                // async load.
                if (int.TryParse(Code.Substring(8).TrimStart("0".ToCharArray()), out num) && num > 0)
                {
                    Children = new List<Street>();

                    if (HasLoadDataSubscriber)
                    {
                        OnStreetsLoaded(this, new EventArgs());
                    }
                    return;
                }

                DbEngine.LoadStreetsAsync(this, list =>
                {
                    Children = list;
                    if (HasLoadDataSubscriber)
                        OnStreetsLoaded(this, new EventArgs());
                });
            }
            else
            {
                if (HasLoadDataSubscriber)
                    OnStreetsLoaded(this, new EventArgs());
            }
        }

        public event EventHandler OnStreetsLoaded;

        public override bool HasLoadDataSubscriber => OnStreetsLoaded != null;

        #endregion

    }
}
