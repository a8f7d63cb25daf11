/*
 * Presents towns: it lists, searches and describes them. The source depends on the owner and on
 * whether DbEngine.AllTownsAndCities has been filled. Before that list exists, only raion owners
 * yield towns; afterwards a Raion, a Region or no owner each select a different subset. Searching
 * reuses ItemsLoader and filters by name, and the text joins the town, any non-Stub raion and the
 * region.
 */
namespace CladrBrowser.EntityPresenters
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DbModel;

    #endregion

    public class TownPresenter : EntityPresenter<Town, IEntity>
    {
        public TownPresenter()
            : base(typeof(Town))
        {
        }

        public TownPresenter(Town entity) : base(entity)
        {
        }

        public override void ItemsLoader(IEntity owner, Action<List<Town>> callback)
        {
            // Without the full town list, a non-raion owner gets an empty list and a Stub raion
            // with a region gets its Children as they are. Any other raion loads its towns
            // asynchronously.
            if (DbEngine.AllTownsAndCities == null)
            {
                var raion = owner as Raion;
                if (owner == null || raion == null)
                {
                    callback(new List<Town>());
                }
                else if (raion.IsStub && raion.Region != null)
                {
                    callback(raion.Children);
                }
                else
                {
                    DbEngine.LoadTownsAsync(raion, callback);
                }
                return;
            }

            if (owner == null)
            {
                // With no owner, only towns that have no owner are returned.
                callback(DbEngine.AllTownsAndCities.Where(town => town.Owner == null).ToList());
                return;
            }

            // Children that are already loaded and non-empty are used as they are, keeping only
            // the Town items.
            if (owner.ChildrenLoaded && owner.GetChildren().Any())
            {
                callback(owner.GetChildren().OfType<Town>().ToList());
            }
            else
            {
                var ownerRaion = owner as Raion;
                var ownerRegion = owner as Region;

                List<Town> towns = null;

                if (ownerRaion != null)
                {
                    if (ownerRaion.Towns == null || !ownerRaion.Towns.Any())
                    {
                        DbEngine.LoadTowns(ownerRaion);
                    }
                    if (ownerRaion.IsStub)
                    {
                        towns = ownerRaion.Towns;
                    }
                    else
                    {
                        // A non-Stub raion answers through a one-shot OnTownsLoaded handler,
                        // subscribed before LoadTowns so that the event is raised. The handler
                        // removes itself before calling back.
                        EventHandler townsLoaded = null;
                        townsLoaded = (o, eventArgs) =>
                        {
                            ownerRaion.OnTownsLoaded -= townsLoaded;
                            callback(ownerRaion.Towns);
                        };
                        ownerRaion.OnTownsLoaded += townsLoaded;
                        ownerRaion.LoadTowns();
                        return;
                    }
                }
                else
                {
                    // A Region owner gives its directly owned Objects, and any other owner type
                    // gives every town.
                    towns = ownerRegion?.Objects ?? DbEngine.AllTownsAndCities;
                }
                callback(towns);
            }
        }

        public override void AltItemsLoader(IEntity owner, Action<List<Town>> callback)
        {
            // Ignores the owner and returns the whole cached town list.
            callback(DbEngine.AllTownsAndCities);
        }

        public override void LikeSearcher(string name, IEntity owner, Action<List<Town>> callback)
        {
            ItemsLoader(
                owner,
                towns =>
                    callback(
                        towns.Where(town => town.Name.LowCaseCmp(name)).ToList()));
        }

        public override void GetValueByForeign(IEntity foreign, Action<IEntity> callback)
        {
            var region = foreign as Region;

            if (region == null || DbEngine.AllTownsAndCities == null)
            {
                return;
            }

            // Matches a city whose name equals the region's name exactly. No callback happens when
            // the full list is missing or no city matches.
            Town city = DbEngine.AllTownsAndCities.FirstOrDefault(t => t.IsCity && t.Name == region.Name);

            if (city == null)
            {
                return;
            }

            callback(city);
        }

        public override string Text
        {
            get
            {
                if (Entity == null)
                {
                    return "Town is null";
                }

                if (Entity.IsEmpty)
                {
                    return string.Empty;
                }

                if (Entity.Region == null)
                {
                    // Loads the region before it is used in the text.
                    Entity.LoadRegion();
                }

                return $"{Entity.FullName} | {(Entity.Raion != null && !Entity.Raion.IsEmpty && !Entity.Raion.IsStub ? Entity.Raion.FullName + " | " : "")}{Entity.Region?.FullName}";
            }
        }

        public override void UpdateOwner(Town entity)
        {
            base.UpdateOwner(entity);

            // After the entity changes, its raion and InRaion are resolved again.
            Entity.LoadRaion();
        }

        public override void Invalidate()
        {
            base.Invalidate();
            Entity?.Invalidate();

            // Raising Text lets bindings refresh after the entity has recalculated its owners and
            // streets.
            OnPropertyChanged("Text");
        }
    }
}
