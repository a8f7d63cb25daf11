/*
 * Models a top-level region (level 1) that holds its raions and the towns it owns directly. These
 * are loaded through DbEngine on request, and an event announces when they are ready. Raions
 * always starts with a raion built from DbEntity.Stub at index 0, and other code relies on that
 * entry. Objects starts empty and is filled elsewhere.
 */
namespace CladrBrowser.DbModel
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Annotations;

    #endregion

    //  Область
    public class Region : Kladr<IEntity, IEntity>
    {
        public List<Raion> Raions { get; private set; }
        public List<Town> Objects { get; private set; }

        public Region([NotNull] DataRow src) : base(src, 1)
        {
            Objects = new List<Town>();
            Raions = new List<Raion> {new Raion(DbEntity.Stub, this)};
        }

        public Region([NotNull] DataRow src, [NotNull] IEnumerable<DataRow> raions) : base(src, 1)
        {
            Objects = new List<Town>();
            Raions = raions.Select(r => new Raion(r, this)).ToList();
            Raions.Insert(0, new Raion(DbEntity.Stub, this));
        }

        public Town AsTown()
        {
            return new Town(Src, Level, this, false);
        }

        #region OnRaionsAndCitiesLoaded event

        public void LoadRaionsAndCities()
        {
            // Loading is skipped when Objects already has items or Raions holds more than the Stub
            // entry. Subscribers are notified in both cases, synchronously when nothing needs
            // loading.
            if (Objects.Count <= 0 && Raions.Count <= 1)
            {
                DbEngine.LoadRaionsAndCitiesAsync(this, list =>
                {
                    if (HasLoadDataSubscriber)
                        OnRaionsAndCitiesLoaded(this, new EventArgs());
                });
            }
            else
            {
                if (HasLoadDataSubscriber)
                    OnRaionsAndCitiesLoaded(this, new EventArgs());
            }
        }

        public event EventHandler OnRaionsAndCitiesLoaded;

        public override bool HasLoadDataSubscriber => OnRaionsAndCitiesLoaded != null;

        #endregion

        public override string FullName
        {
            get
            {
                // Republics put the abbreviation's full name in front, while oblasts and krais put
                // it after and lowercase it. For example, with an abbreviation record named "Край"
                // and Name "N", the result is "N край". First throws when DbEngine.Sokrs has no
                // exact abbreviation.
                if (Socr.StartsWith("Респ"))
                {
                    var prefix = DbEngine.Sokrs.First(s => s.Socr == "Респ").Name;

                    return $"{prefix} {Name}";
                }

                if (Socr.StartsWith("обл"))
                {
                    var postfix = DbEngine.Sokrs.First(r => r.Socr == "обл").Name;

                    return $"{Name} {postfix.ToLower()}";
                }

                if (Socr.StartsWith("край"))
                {
                    var postfix = DbEngine.Sokrs.First(r => r.Socr == "край").Name;

                    return $"{Name} {postfix.ToLower()}";
                }

                return base.FullName;
            }
        }
    }
}
