/*
 * Wraps one classifier table row as an entity that knows its owner, its level and its children.
 * Column values are read by name and come back null for entities without a row. The non-generic
 * base supplies a placeholder row whose code is STUB. The generic constructor rewrites that code
 * to STUB:<owner code>, which DbEngine strips before querying. Code drops the raw code's last two
 * characters, and Actual is true only when those two are 00.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CladrBrowser.Interfaces;

namespace CladrBrowser.DbModel
{
    public class DbEntity
    {
        public const string STUB = "STUB";

        private static DataTable _stub;

        /// <summary>
        /// Every read appends a new row to one shared table and returns it, so each stub gets its
        /// own row. Lookups of CODE, NAME, SOCR and INDEX find these columns because DataRow column
        /// names match regardless of case.
        /// </summary>
        public static DataRow Stub
        {
            get
            {
                if (_stub == null)
                {
                    _stub = new DataTable{Columns = {{"Code", typeof (string)}, {"Name", typeof (string)}, {"Socr", typeof (string)}, {"Level", typeof (int)}, {"Index", typeof (string)}}};
                    return _stub.LoadDataRow(new object[] { STUB, "", "", 0, "" }, true);
                }
                return _stub.LoadDataRow(new object[] { STUB, "", "", 0, "" }, true);
            }
        }
    }

    public abstract class DbEntity<TOwn, TChild> : DbEntity, IEntity<TOwn, TChild>
        where TOwn : IEntity
        where TChild : IEntity
    {
        protected readonly DataRow Src;

        private readonly object _childrenLock = new object();
        /// <summary>
        /// First-letter index over _children, built by GetLikeChildren; both fields are guarded by
        /// _childrenLock.
        /// </summary>
        private Dictionary<char, List<TChild>> _childrenDict;
        private List<TChild> _children;
        public List<TChild> Children
        {
            get
            {
                return _children;
            }
            protected set
            {
                // Replacing the list drops the index, so the next search rebuilds it from the new
                // items.
                lock (_childrenLock)
                {
                    _children = value;
                    _childrenDict = null;
                }
            }
        }

        protected DbEntity(DataRow src, int level, TOwn owner)
        {
            Src = src;
            Level = level;
            Owner = owner;

            // For a stub with owner code 77000000000, the code becomes STUB:77000000000, which
            // keeps IsStub true and ties the placeholder to its owner.
            if (IsStub && owner != null)
                _code = string.Format("{0}:{1}", STUB, Owner.Code); 
        }

        public IEntityPresenter Presenter { get; set; }

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        public override string ToString()
        {
            // An entity without a row prints its type name instead of FullName.
            return IsEmpty ? base.ToString() : FullName;
        }

        public bool IsEmpty { get { return Src == null; } }

        public bool IsStub { get { return !IsEmpty && Code.StartsWith(STUB); } }

        public bool ChildrenLoaded { get { return Children != null; } }

        public TOwn Owner { get; protected set; }

        protected void UpdateOwner(TOwn owner)
        {
            Owner = owner;
        }

        public int Level { get; private set; }

        private string _code;
        /// <summary>
        /// Caches the code without its last two characters, so 7700100000000 gives 77001000000. A
        /// stub code, or one of two characters or fewer, is kept whole.
        /// </summary>
        public virtual string Code
        {
            get
            {
                if (_code != null || IsEmpty)
                    return _code;

                var fullCode = Src.Field<string>("CODE");
                if (!fullCode.StartsWith(STUB) && fullCode.Length > 2) 
                    fullCode = fullCode.Substring(0, fullCode.Length - 2);
                return _code = fullCode;
            }
        }

        private string _actualCode;
        private bool _actual;
        /// <summary>
        /// True only when the raw code ends in 00, so 7700100000051 gives false. For codes of two
        /// characters or fewer, _actualCode stays null, so the result is false and is worked out
        /// again on each read.
        /// </summary>
        public virtual bool Actual
        {
            get
            {
                if (_actualCode != null || IsEmpty)
                    return _actual;

                var fullCode = Src.Field<string>("CODE");
                if (fullCode.Length > 2) 
                    _actualCode = fullCode.Substring(fullCode.Length - 2);
                return _actual = _actualCode == "00";
            }
        }

        public virtual IEnumerable<IEntity> GetChildren()
        {
            return Children.OfType<IEntity>();
        }

        public virtual string FullName
        {
            [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
            get { return string.Format("{0}. {1}", Socr, Name); }
        }

        /// <summary>
        /// Returns children whose name starts with the given text, ignoring case; the text needs at
        /// least two characters. The first call buckets children by lowercased first letter, so a
        /// search for Mo scans only the m bucket. Only the Children setter drops the index, so
        /// items added to the same list afterwards are missing from it until then.
        /// </summary>
        public List<TChild> GetLikeChildren(string name)
        {
            lock (_childrenLock)
            {
                if (string.IsNullOrEmpty(name) || name.Length < 2 || _children == null)
                    return new List<TChild>();

                if (_childrenDict == null)
                {
                    _childrenDict = new Dictionary<char, List<TChild>>();
                    _children.ForEach(v =>
                    {
                        var key = char.ToLower(v.Name[0]);
                        if (_childrenDict.ContainsKey(key))
                        {
                            _childrenDict[key].Add(v);
                            return;
                        }
                        _childrenDict.Add(key, new List<TChild>{v});
                    });
                }

                char childKey = char.ToLower(name[0]);
                return !_childrenDict.ContainsKey(childKey)
                    ? new List<TChild>()
                    : _childrenDict[childKey].Where(c => c.Name.LowCaseCmp(name)).ToList();
            }
        }

        public string Index { get { return IsEmpty ? null : Src.Field<string>("INDEX"); } }

        public string Name { get { return IsEmpty ? null : Src.Field<string>("NAME"); } }

        public string Socr { get { return IsEmpty ? null : Src.Field<string>("SOCR"); } }

        public string Gninmb { get { return IsEmpty ? null : Src.Field<string>("GNINMB"); } }

        public string Ocatd { get { return IsEmpty ? null : Src.Field<string>("OCATD"); } }

        public string Uno { get { return IsEmpty ? null : Src.Field<string>("UNO"); } }

        public IEntity GetOwner() { return Owner; }

        /// <summary>
        /// Derived types report here whether their load event has any listener.
        /// </summary>
        public abstract bool HasLoadDataSubscriber { get; }
        
        public virtual void Invalidate()
        {
        }

        public bool IsCity { get { return !IsEmpty && Socr == "г"; } }
    }

    public static class Extensions
    {
        /// <summary>
        /// Both strings are lowercased with the current culture before the prefix test.
        /// </summary>
        public static bool LowCaseCmp (this string src, string begins)
        {
            return src.ToLower().StartsWith(begins.ToLower());
        }
    }
}
