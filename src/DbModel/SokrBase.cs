/*
 * Wraps one row of the abbreviation table and reads level, type code, short name and full name by
 * column. LEVEL and KOD_T_ST are stored as strings, and int.Parse throws if they are not numeric.
 */
namespace CladrBrowser.DbModel
{
    #region Using

    using System.Data;

    #endregion

    public sealed class SokrBase
    {
        readonly DataRow _src;

        public SokrBase(DataRow src)
        {
            _src = src;
        }

        public override string ToString()
        {
            return _src != null ? FullName : base.ToString();
        }

        public string FullName => $"{Level}   {Socr} - {Name}";

        public int Level => int.Parse(_src.Field<string>("LEVEL"));

        public int KodTst => int.Parse(_src.Field<string>("KOD_T_ST"));

        public string Socr => _src.Field<string>("SCNAME");

        public string Name => _src.Field<string>("SOCRNAME");
    }

}
