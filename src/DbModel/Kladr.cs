/*
 * Adds the STATUS column and a settable WPF element to the classifier entities, so a view can be
 * kept with the entity it shows.
 */
using System.Data;
using System.Windows;

namespace CladrBrowser.DbModel
{
    public abstract class Kladr<TOwn, TChild> : DbEntity<TOwn, TChild>
        where TOwn : IEntity
        where TChild : IEntity
    {
        protected Kladr(DataRow src, int level, TOwn owner = default(TOwn)) : base(src, level, owner)
        {
        }

        public string Status { get { return Src.Field<string>("STATUS"); } }

        public UIElement ControlView { get; set; }
    }
}
