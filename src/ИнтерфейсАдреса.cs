/*
 * The read-only parts of an address, from country down to flat, plus a free-form
 * extra-information line; Адрес implements it.
 */
namespace CladrBrowser {
	interface ИнтерфейсАдреса {
	    string Страна { get; }
	    string Индекс { get; }
	    string Регион { get; }
	    string Район { get; }
	    string Город { get; }
	    string Улица { get; }
	    string Дом { get; }
	    string Корпус { get; }
	    string Строение { get; }
	    string Квартира { get; }
	    string ДополнительнаяИнформация { get; }
	}
}
