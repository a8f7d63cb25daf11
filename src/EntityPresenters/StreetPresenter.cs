/*
 * Presents the streets of a town, using the town's cached Streets when present and otherwise
 * loading them through DbEngine.
 */
namespace CladrBrowser.EntityPresenters
{
    #region Using

    using System;
    using System.Collections.Generic;
    using DbModel;

    #endregion

    internal class StreetPresenter : EntityPresenter<Street, Town>
    {
        public StreetPresenter() : base(typeof(Street))
        {
        }

        public StreetPresenter(Street entity) : base(entity)
        {
        }

        public override void ItemsLoader(Town town, Action<List<Street>> callback)
        {
            if (town != null && town.Streets != null)
            {
                callback(town.Streets);
            }
            else
            {
                DbEngine.LoadStreetsAsync(town, callback);
            }
        }

        public override void LikeSearcher(string name, Town town, Action<List<Street>> callback)
        {
            if (town == null)
            {
                callback(new List<Street>());
                return;
            }

            // When the streets do not exist yet, a one-shot handler is subscribed first so that
            // HasLoadDataSubscriber is true and LoadStreets raises the event. This works whether
            // the load finishes at once or after the async call. The handler removes itself and
            // then searches the loaded children.
            if (town.Streets == null)
            {
                OnWork = true;
                // Declared as null first so the lambda can refer to itself when it unsubscribes.
                EventHandler streetSearcher = null;
                streetSearcher = (o, a) =>
                {
                    OnWork = false;
                    town.OnStreetsLoaded -= streetSearcher;
                    callback(town.GetLikeChildren(name));
                };
                town.OnStreetsLoaded += streetSearcher;
                town.LoadStreets();
            }
            else
            {
                callback(town.GetLikeChildren(name));
            }
        }

        public override string Text
        {
            get
            {
                if (Entity == null)
                {
                    // A null entity gives a visible message instead of an empty string.
                    return "Street is null";
                }

                if (Entity.Town == null || Entity.IsEmpty)
                {
                    return string.Empty;
                }

                return $"{Entity.FullName} | {Entity.Town.FullName}";
            }
        }
    }
}
