/*
 * Holds one address as plain strings, from country down to flat, plus a free-form
 * extra-information line. Every part is set once through optional constructor arguments and is
 * read-only outside the class through ИнтерфейсАдреса.
 */
namespace CladrBrowser {
	class Адрес : ИнтерфейсАдреса {
	    public string Страна { get; private set; }
	    public string Индекс { get; private set; }
	    public string Регион { get; private set; }
	    public string Район { get; private set; }
	    public string Город { get; private set; }
	    public string Улица { get; private set; }
	    public string Дом { get; private set; }
	    public string Корпус { get; private set; }
	    public string Строение { get; private set; }
	    public string Квартира { get; private set; }

        /// <summary>
        /// All arguments default to null, so callers pass only the known parts by name; nothing is
        /// validated or trimmed.
        /// </summary>
        public Адрес(string страна = null, string индекс = null, string регион = null, string район = null, string город = null, string улица = null, string дом = null, string корпус = null, string строение = null, string квартира = null, string допинфо = null) {
			Страна = страна;
			Индекс = индекс;
			Регион = регион;
			Район = район;
			Город = город;
			Улица = улица;
			Дом = дом;
			Корпус = корпус;
			Строение = строение;
			Квартира = квартира;
			ДополнительнаяИнформация = допинфо;
		}

	    public string ДополнительнаяИнформация { get; private set; }
	}
}
