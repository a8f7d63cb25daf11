/*
 * Declares the common contract for classifier entities: code, name, postal index and level values,
 * a link to the presenter, and untyped access to the owner and children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CladrBrowser.Interfaces;

namespace CladrBrowser.DbModel
{
    public interface IEntity
    {
        IEntityPresenter Presenter { get; set; }
        bool HasLoadDataSubscriber { get; }

        bool IsEmpty { get; }
        bool IsStub { get; }
        bool ChildrenLoaded { get; }
        IEnumerable<IEntity> GetChildren();
        string FullName { get; }
        string Code { get; }
        int Level { get; }
        string Name { get; }
        string Index { get; }

        IEntity GetOwner();
        void Invalidate();
    }

    /// <summary>
    /// The generic form types Owner and Children, while the base GetOwner and GetChildren still
    /// serve untyped callers.
    /// </summary>
    public interface IEntity<TOwn, TChild> : IEntity where TOwn: IEntity where TChild: IEntity
    {
        TOwn Owner { get; }
        List<TChild> Children { get; }
    }
}
