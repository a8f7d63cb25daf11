/*
 * Base for presenters that link one model entity to the UI and that load, search and describe
 * entities of its type for a given owner. The non-generic callers cast the owner to TOwn, run the
 * loader or searcher, and turn its List<T> into a List<IEntity>. Subclasses override ItemsLoader,
 * AltItemsLoader, LikeSearcher, Text and the owner hooks. OnWork raises PropertyChanged so the UI
 * can show that a load is running.
 */
namespace CladrBrowser.EntityPresenters
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Annotations;
    using DbModel;
    using Interfaces;

    #endregion

    public abstract class EntityPresenter<T, TOwn> : IEntityPresenter<T, TOwn>, IEntityPresenter, INotifyPropertyChanged where T : IEntity where TOwn : IEntity
    {
        private Type _type;

        public Type EntityType
        {
            get { return _type; }
            private set
            {
                // The setter rejects a type that differs from the held entity's runtime type.
                if (Entity != null && Entity.GetType() != value)
                {
                    throw new Exception("Сущность не соответствующего типа");
                }

                _type = value;
            }
        }

        public T Entity { get; private set; }

        /// <summary>
        /// Получает значение этой сущности по её внешней для сущности
        /// </summary>
        public virtual void GetValueByForeign(IEntity foreign, Action<IEntity> callback)
        {
        }

        public virtual void SetDefaultValueByOwner(IEntity owner, Action<IEntity> callback)
        {
        }

        #region IEntityPresenter implementation

        /// <summary>
        /// Вызывается, когда у этой сущности поменялся владелец, чтобы можно было перезагрузить сущность у нового владельца
        /// </summary>
        public virtual void UpdateOwner(T entity)
        {
            // A null or equal entity leaves Entity unchanged, so overrides that follow up with
            // more loading work on the current Entity.
            if (entity != null && !entity.Equals(Entity))
            {
                Entity = entity;
            }
        }

        public override string ToString()
        {
            return Text;
        }

        public IEntity GetEntity()
        {
            return Entity;
        }

        private bool _onWork;

        public bool OnWork
        {
            get { return _onWork; }
            protected set
            {
                _onWork = value;
                OnPropertyChanged("OnWork");
            }
        }

        public void UpdateHostedEntity(IEntity entity)
        {
            // The cast throws InvalidCastException when the entity is not a T.
            UpdateOwner((T)entity);
        }

        #endregion

        protected EntityPresenter()
        {
        }

        protected EntityPresenter(Type type)
        {
            _type = type;
        }

        protected EntityPresenter(T entity)
        {
            // The presenter registers itself on the entity, so the entity can reach back to it.
            _type = entity.GetType();
            Entity = entity;
            entity.Presenter = this;
        }

        /// <summary>
        /// Empty when there is no entity or it reports IsEmpty.
        /// </summary>
        public virtual string Text => Entity?.IsEmpty == false ? Entity.FullName : string.Empty;

        /// <summary>
        /// Метод загружающий объекты для этой сущности
        /// </summary>
        public virtual void ItemsLoader(TOwn owner, Action<List<T>> callback)
        {
            // The default loader never calls the callback, so it clears OnWork itself; otherwise
            // ItemsLoaderCaller would leave it true.
            OnWork = false;
        }

        /// <summary>
        /// Аналогично ItemsLoader, только без посещения БД
        /// </summary>
        public virtual void AltItemsLoader(TOwn owner, Action<List<T>> callback)
        {
            OnWork = false;
        }

        /// <summary>
        /// Метод ищущий объекты по подстроке для этой сущности
        /// </summary>
        /// <param name="name">Подстрока для поиска</param>
        /// <param name="owner">Владелец сущности</param>
        /// <param name="callback">Коллбек принимающий результат поиска</param>
        public virtual void LikeSearcher(string name, TOwn owner, Action<List<T>> callback)
        {
        }

        public void LikeSearcherCaller(string name, IEntity owner, Action<List<IEntity>> callback)
        {
            // Wraps the callback so the typed result reaches the caller as a List<IEntity>; the
            // owner cast throws if the owner is of another type.
            LikeSearcher(name, (TOwn)owner, list => callback(list.OfType<IEntity>().ToList()));
        }

        public virtual void Invalidate()
        {
        }

        public void ItemsLoaderCaller(IEntity owner, Action<List<IEntity>> callback, bool useAlt)
        {
            // OnWork stays true until the loader calls back and is cleared only after the caller's
            // callback returns. A loader that never calls back therefore leaves it set unless it
            // clears it itself.
            OnWork = true;

            if (useAlt)
            {
                AltItemsLoader(
                    (TOwn)owner,
                    list =>
                    {
                        callback(list.OfType<IEntity>().ToList());
                        OnWork = false;
                    });
            }
            else
            {
                ItemsLoader(
                    (TOwn)owner,
                    list =>
                    {
                        callback(list.OfType<IEntity>().ToList());
                        OnWork = false;
                    });
            }
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(
            string propertyName)
        {
            // Copying the handler first avoids a race with an unsubscribe between the null check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
