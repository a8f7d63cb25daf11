/*
 * Presents raions: it lists and searches a region's raions after asking DbEngine to load them, and
 * describes each raion together with its region.
 */
namespace CladrBrowser.EntityPresenters
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DbModel;

    #endregion

    internal class RaionPresenter : EntityPresenter<Raion, Region>
    {
        public RaionPresenter() : base(typeof(Raion))
        {
        }

        public RaionPresenter(Raion entity) : base(entity)
        {
        }

        public override void ItemsLoader(Region region, Action<List<Raion>> callback)
        {
            DbEngine.LoadRaionsAndCities(region);

            if (region == null) { callback(new List<Raion>()); return;}

            // Puts a Stub raion back at index 0 when it is missing, so the list always starts with
            // the entry that Text shows as the region's own objects.
            if (region.Raions.Count == 0 || !region.Raions[0].IsStub)
            {
                region.Raions.Insert(0, new Raion(DbEntity.Stub, region));
            }

            callback(region.Raions);
        }

        public override void LikeSearcher(string name, Region region, Action<List<Raion>> callback)
        {
            DbEngine.LoadRaionsAndCities(region);

            if (region == null) { callback(new List<Raion>()); return;}

            string n = name.ToLower();

            // Only raions owned by this very region are matched, and the name is lowercased before
            // LowCaseCmp.
            callback(region.Raions.Where(r => r.Owner == region && r.Name.LowCaseCmp(n)).ToList());
        }

        public override void UpdateOwner(Raion entity)
        {
            base.UpdateOwner(entity);

            // After the new raion is taken, its region is looked up again from its code.
            Entity.LoadRegion();
        }

        public override void SetDefaultValueByOwner(IEntity owner, Action<IEntity> callback)
        {
            Region reg = owner as Region;

            if (reg == null) { return; }

            DbEngine.LoadRaionsAndCities(reg);

            if (reg.Raions == null) { return; }

            // The default is the region's first Stub raion; the callback is skipped when there is
            // none.
            Raion def = reg.Raions.FirstOrDefault(r => r.IsStub);

            if (def == null) {return;}

            callback(def);
        }

        public override string Text
        {
            get
            {
                if (Entity == null || Entity.IsEmpty || Entity.Region == null || Entity.Region.IsEmpty)
                {
                    return string.Empty;
                }

                if (!Entity.IsStub)
                {
                    return $"{Entity.FullName} | {Entity.Region.FullName}";
                }

                return $"-- Объекты областного подчинения -- ({Entity.Region.FullName})";
            }
        }
    }
}
