/*
 * Presents regions. Every region in DbEngine.Regions is listed whatever owner is passed, and a
 * search filters them by name with LowCaseCmp; both call back synchronously.
 */
namespace CladrBrowser.EntityPresenters
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DbModel;

    #endregion

    internal class RegionPresenter : EntityPresenter<Region, IEntity>
    {
        public RegionPresenter() : base(typeof(Region))
        {
        }

        public RegionPresenter(Region entity) : base(entity)
        {
        }

        public override void ItemsLoader(IEntity owner, Action<List<Region>> callback)
        {
            callback(DbEngine.Regions);
        }

        public override void LikeSearcher(string name, IEntity owner, Action<List<Region>> callback)
        {
            callback(DbEngine.Regions.Where(reg => reg.Name.LowCaseCmp(name)).ToList());
        }
    }
}
