/*
 * Street at level 5, owned by a Town; it has no load event, so HasLoadDataSubscriber is false.
 */
namespace CladrBrowser.DbModel
{
    #region Using

    using System.Data;

    #endregion

    public class Street : DbEntity<Town, IEntity>
    {
        public Town Town => Owner;

        public Street(DataRow src, Town owner) : base(src, 5, owner)
        {
        }

        public override bool HasLoadDataSubscriber => false;
    }
}
