/*
 * Loads named value lists from Properties/Classifiers.xml beside the running assembly and filters
 * them by word prefix. Load(string) parses the XML document once into a static field that all
 * calls share. It then finds the Classifier element whose Id matches, builds it through the
 * private Load(XmlNode) and caches the result per id, so repeated calls return the same instance.
 * SearchMatch builds a new Classifier holding only the items that have a word starting with the
 * given text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Linq;

namespace XmlClassifier {
	/// <summary>
	/// XML классификатор
	/// </summary>
	/// <example>
	/// <code>
	/// классификатор/Properties/Classifiers.xml
	/// <![CDATA[
	/// <?xml version="1.0" encoding="utf-8" ?>
	/// <Classifiers>
	///     <Classifier Id="Статус">
	///         <Item>Студент</Item>
	///         <Item>Выпускник</Item>
	///     </Classifier>
	/// </Classifiers>
	/// ]]>
	/// </code>
	/// </example>
	/// <example>
	/// <code>
	/// var classifier = Classifier.Load("Статус");
	/// </code>
	/// </example>
	/// <example>
	/// <code>
	/// var c = Classifier.Load("Статус");
	/// var t = c.SearchMatch("Выпу");
	/// </code>
	/// </example>
	public class Classifier : ClassifierItem {
		/// <summary>
		/// Directory of the executing assembly; the XML file is resolved relative to it, not to the
		/// current working directory.
		/// </summary>
		static readonly string Path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		/// <summary>
		/// Loaded on the first uncached Load(string) call and kept for the life of the process, so
		/// later edits to the file are not seen.
		/// </summary>
		static XmlDocument Source = null;
		/// <summary>
		/// Keyed by Id and filled only with classifiers that were found, so an unknown id is
		/// searched for in the document again on each call.
		/// </summary>
		static IDictionary<string, Classifier> cache = new Dictionary<string, Classifier>();

		protected internal Classifier(string id) : base(id, null, null) {
		}

		Classifier(string id, string name, List<ClassifierItem> items) : base(id, name, items) {
		}

		/// <summary>
		/// Загрузка классификатора из xml-узла
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		static Classifier Load(XmlNode source) {
			if (source == null) throw new ArgumentNullException("source");
			if (source.Attributes == null) throw new ArgumentOutOfRangeException("source");
			if (source.Attributes["Id"] == null) throw new ArgumentOutOfRangeException("source");

			// Specific elements are grouped by their Id. Two Specific elements with the same Id
			// merge their Item lists in document order, and the whole grouping is passed to each
			// top-level item.
			var specificGroup = new Dictionary<string, List<ClassifierItem>>();
			var specific = source.SelectNodes("Specific");
			if (specific != null) {
				foreach (XmlNode node in specific) {
					var items = node.SelectNodes("Item");
					var nameGroup = node.Attributes["Id"].Value;
					if (!specificGroup.ContainsKey(nameGroup))
						specificGroup.Add(nameGroup, new List<ClassifierItem>());

					specificGroup[nameGroup].AddRange(items.Cast<XmlNode>().Select(item => new ClassifierItem(item)));
				}
			}
			var itemList = source.SelectNodes("Item");
			if (itemList == null) return null;

			var classifier = new Classifier(source.Attributes["Id"].Value);
			if (source.Attributes["Watermark"] != null) {
				classifier.Watermark = source.Attributes["Watermark"].Value;
			}
			// Top-level items are deduplicated by inner XML, and the first occurrence wins: two
			// <Item>A</Item> entries give one item. The check scans the list once per item.
			var alreadyAdded = new List<string>();
			for (int i = 0; i < itemList.Count; i++) {
				var item = itemList[i];
				if (!alreadyAdded.Contains(item.InnerXml)) {
					classifier.Add(new ClassifierItem(item, specificGroup));
					alreadyAdded.Add(item.InnerXml);
				}
			}
			return classifier;
		}

	    public static Classifier Load(string id) {
            if (id == null) throw new ArgumentNullException("id");
            Classifier cachedClassifier;
            if (cache.TryGetValue(id, out cachedClassifier)) {
                return cachedClassifier;
            }
            if (Source == null) {
                var source = new XmlDocument();
                // A null resolver keeps the document from fetching external DTDs or entities while
                // it loads. The field is set only once the file has loaded, so a failed load is
                // tried again on the next call.
                source.XmlResolver = null;
                source.Load(System.IO.Path.Combine(Path, @"Properties/Classifiers.xml"));
                Source = source;
            }
            var node = Source.SelectNodes("/Classifiers/Classifier").Cast<XmlNode>()
                .FirstOrDefault(n => n.Attributes != null && n.Attributes["Id"] != null && n.Attributes["Id"].Value == id);
            if (node == null) return null;
            cachedClassifier = Load(node);
            cache[id] = cachedClassifier;
            return cachedClassifier; 
        }

		/// <summary>
		/// Поиск совпадений
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public Classifier SearchMatch(string value) {
			if (value == null) return null;
			// Matching is a lower-cased prefix test on space-separated words. For "выпу",
			// "Выпускник" matches and "Бывший выпускник" matches through its second word, while
			// "пуск" matches neither. An empty value matches every item, since every word starts
			// with "". The new instance gets this classifier's Id and Value.
			var valLow = value.ToLower();
			return new Classifier(Id, Value, 
				Items.Where(i => i.Value.ToLower()
					.Split(" ".ToCharArray())
					.Any(w => w.StartsWith(valLow))).ToList());
		}
	}
}
