/*
 * One entry of an XML classifier: an Id, its text Value, an optional Watermark and its own child
 * Items, which it enumerates. Built from an Item element, it takes the Id attribute or, without
 * one, the element's text; a top-level Item whose Id names a Specific group gets that group's
 * items as its own.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XmlClassifier {
	public class ClassifierItem : IEnumerable<ClassifierItem> {
		public string Id { get; private set; }
		public string Value { get; set; }
		public string Watermark { get; set; }
		public List<ClassifierItem> Items { get; private set; }

		public ClassifierItem(string id, string value = null, List<ClassifierItem> items = null) {
			Id = id;
			Value = value;
			Items = items ?? new List<ClassifierItem>();
		}

		public ClassifierItem(XmlNode item, Dictionary<string, List<ClassifierItem>> specific = null)
			: this(item.Attributes["Id"] != null ? item.Attributes["Id"].Value : item.InnerText, item.InnerText) {
			if (item.Attributes["Watermark"] != null) {
				Watermark = item.Attributes["Watermark"].Value;
			}
			List<ClassifierItem> group;
			if (specific != null && specific.TryGetValue(Id, out group)) {
				Items = group;
			}
		}

		public void Add(ClassifierItem item) {
			Items.Add(item);
		}

		public IEnumerator<ClassifierItem> GetEnumerator() {
			return Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
