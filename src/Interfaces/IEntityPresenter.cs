/*
 * Declares presenters in two layers: an untyped one whose caller methods take IEntity and return
 * results through callbacks, and a generic one with typed loaders, a searcher and an owner update
 * for concrete entity and owner types.
 */
using System;
using System.Collections.Generic;
using CladrBrowser.DbModel;

namespace CladrBrowser.Interfaces
{
    public interface IEntityPresenter
    {
        Type EntityType { get; }
        string Text { get; }

        string ToString();
        IEntity GetEntity();

        bool OnWork { get; }
        void UpdateHostedEntity(IEntity entity);
        void ItemsLoaderCaller(IEntity owner, Action<List<IEntity>> callback, bool useAlt = false);
        void LikeSearcherCaller(string name, IEntity owner, Action<List<IEntity>> callback);
        void GetValueByForeign(IEntity foreign, Action<IEntity> callback);
        void SetDefaultValueByOwner(IEntity owner, Action<IEntity> callback);

        void Invalidate();
    }

    public interface IEntityPresenter<T, TOwn> : IEntityPresenter
        where T : IEntity
        where TOwn : IEntity
    {
        /// <summary>
        /// Re-declaring EntityType, Text and ToString hides the base members, and one public member
        /// with the matching signature in an implementing class satisfies both declarations.
        /// </summary>
        Type EntityType { get; }

        T Entity { get; }
        string Text { get; }
        void ItemsLoader(TOwn owner, Action<List<T>> callback);
        void AltItemsLoader(TOwn owner, Action<List<T>> callback);
        void LikeSearcher(string name, TOwn owner, Action<List<T>> callback);
        void UpdateOwner(T entity);

        string ToString();
    }
}
