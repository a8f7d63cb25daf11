/*
 * Code-behind for an editable combo box that picks an item from a Classifier or accepts free text.
 * Setting Items copies it into MatchItems, which the drop-down list binds to. Changing Text looks
 * for an item with exactly that value; failing that, it wraps the text in a ClassifierItem with Id
 * "0", and the Value coercion turns the empty and "0" Ids into the item watermark drawn over the
 * text box. The template's text box and list hand themselves to the control through the GetPart
 * attached property and the Initialized handler. The preview key and mouse handlers then drive
 * selection, drop-down opening and focus.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CladrBrowser.Annotations;
using XmlClassifier;

namespace CladrBrowser.XmlClassifier
{
    public partial class XmlClassifier : INotifyPropertyChanged {
        /// <summary>
        /// When Value is already a free-text item (Id "0"), the new text is written into that item
        /// in place, so typing does not replace Value on each keystroke. Otherwise a case-sensitive
        /// exact match in Items becomes Value. With no match, a new Id "0" item is set, and if
        /// Items holds an item with an empty Id, that item's watermark is shown. With Items null
        /// and no free-text Value, Value is left unchanged.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof (string),
			typeof (XmlClassifier), new PropertyMetadata((o, e) => {
				var ctrl = (XmlClassifier) o;
				if (ctrl.Value != null && ctrl.Value.Id == "0") {
					ctrl.Value.Value = (string) e.NewValue;
				} else
				if (ctrl.Items != null) {
					var classifierItem = ctrl.Items.FirstOrDefault(i => i.Value == (string)e.NewValue);
					if (classifierItem != null) {
						ctrl.Value = classifierItem;
					} else {
                        var value = (string) e.NewValue;
						ctrl.Value = new ClassifierItem("0", value);
					    // Empty text stops here, so the item watermark stays as the coercion of
					    // the new free-text Value left it.
					    if (string.IsNullOrEmpty(value)) {
					        return;
					    }
					    var watermarkItem = ctrl.Items.FirstOrDefault(i => i.Id == "");
				        if (watermarkItem != null) {
				            MakeItemWatermarkIfNeed(ctrl, watermarkItem.Watermark);
				        }
					}
				}
			}));
        /// <summary>
        /// Each new Items resets MatchItems to the same classifier, so the drop-down shows the full
        /// list. MatchItems is assigned only here in this class.
        /// </summary>
        public static DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(Classifier), typeof(XmlClassifier), new PropertyMetadata((o, a) => {
            var ctrl = (XmlClassifier)o;
            ctrl.MatchItems = ctrl.Items;
        }));
        public static DependencyProperty MatchItemsProperty = DependencyProperty.Register("MatchItems", typeof(Classifier), typeof(XmlClassifier));
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof (ClassifierItem), typeof (XmlClassifier),
            new PropertyMetadata(null,
                delegate(DependencyObject o, DependencyPropertyChangedEventArgs e) {
                    // A null Value, or one with null text, clears the combo box text and focuses
                    // the editable text box once GetPart has registered it.
                    var val = (ClassifierItem) e.NewValue;
                    var ctrl = (XmlClassifier) o;
                    if (val == null || val.Value == null) {
                        ctrl.ComboBoxCtrl.Text = string.Empty;
                        if (ctrl.PART_EditableTextBox != null) ctrl.PART_EditableTextBox.Focus();
                    }
                },
                delegate(DependencyObject o, object value) {
                    var ctrl = (XmlClassifier) o;
                    var val = (ClassifierItem) value;
                    
                    // Coercion sorts by Id. A regular Id passes through unchanged. An empty Id,
                    // the watermark entry, is swapped for a fresh free-text item carrying its
                    // watermark, so that entry never becomes Value itself. Id "0" pushes its text
                    // into Text and shows its watermark. Null passes through as is.
                    if (val != null && val.Id != "" && val.Id != "0") return val;

                    if (val != null && val.Id == "") {
                        var item = new ClassifierItem("0") { Watermark = val.Watermark };
                        MakeItemWatermarkIfNeed(ctrl, item.Watermark);
                        return item;
                    }

                    if (val != null && val.Id == "0") {
                        // Writing Text re-enters the Text changed callback only when the text
                        // differs from the current one.
                        ctrl.Text = val.Value;
                        MakeItemWatermarkIfNeed(ctrl, val.Watermark);
                        return val;
                    }

                    return value;
                }));

        public static DependencyProperty ExtBtnContentProperty = DependencyProperty.Register("ExtBtnContent", typeof (object), typeof (XmlClassifier));
        public static DependencyProperty ExtBtnCommandProperty = DependencyProperty.Register("ExtBtnCommand", typeof(ICommand), typeof(XmlClassifier));

        public static DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof (object), typeof (XmlClassifier));
        public static DependencyProperty ItemWatermarkProperty = DependencyProperty.Register("ItemWatermark", typeof (object), typeof (XmlClassifier));

		/// <summary>
		/// Set by PreviewTextInput and cleared by the next SelectionChanged, so only a selection
		/// change that follows typed input is collapsed; selections made by mouse or by code are
		/// left alone.
		/// </summary>
		bool _onTextInput;

		/// <summary>
		/// Captured in the ListView's Initialized handler and null until the list has been
		/// initialized; keyboard navigation in the list is skipped while it is null.
		/// </summary>
		ListView _listView;

		/// <summary>
		/// Assigned by the GetPart attached property through the text box style, not by looking the
		/// part up in the template.
		/// </summary>
		TextBox PART_EditableTextBox;

		public XmlClassifier() {
			InitializeComponent();
        }

        void PART_EditableTextBox_OnSelectionChanged(object sender, RoutedEventArgs e) {
			// item has selected with mouse, don't reset the selection
			if (!_onTextInput) return;
			_onTextInput = false;
			var ctrl = (TextBox)sender;
			if (ctrl.SelectionLength == 0) return;
			// Any selection left after typed input is collapsed to a caret at the end of the text:
			// a text of 9 characters gives Select(9, 0), and empty text gives position 0.
			ctrl.Select(string.IsNullOrEmpty(ctrl.Text) ? 0 : ctrl.Text.Length, 0);
		}

		private void PART_EditableTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e) {
			_onTextInput = true;
		}

		/// <summary>
		/// Лишились фокуcа (IsFocus для <see cref="PART_EditableTextBox"/> в <see cref="EditableTextBoxStyle"/>) 
		/// </summary>
	    public event EventHandler DoLostFocus;

	    protected virtual void OnDoLostFocus() {
	        var handler = DoLostFocus;
	        if (handler != null) handler(this, EventArgs.Empty);
	    }

		/// <summary>
		/// Есть фокус (IsFocus для <see cref="PART_EditableTextBox"/> в <see cref="EditableTextBoxStyle"/>)
		/// </summary>
		public bool Focused {
			get { return PART_EditableTextBox != null && PART_EditableTextBox.IsFocused; }
		}

	    public string Text {
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// Коллекция содержащихся в классификаторе элементов <see cref="ClassifierItem"/>
		/// </summary>
		public Classifier Items {
			get { return (Classifier)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		/// <summary>
		/// Объекты отображаемые в списке авто-выбора
		/// </summary>
		public Classifier MatchItems {
			get { return (Classifier)GetValue(MatchItemsProperty); }
			set { SetValue(MatchItemsProperty, value); }
		}

		/// <summary>
		/// Выбранный объект <see cref="ClassifierItem"/> из коллекции <see cref="Items"/>
		/// </summary>
		public ClassifierItem Value {
			get { return (ClassifierItem)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

        /// <summary>
        /// A null or empty watermark removes the item watermark. Otherwise a new italic,
        /// half-opaque TextBlock is created only when its text would differ from the one shown, so
        /// repeated calls with the same text keep the existing element.
        /// </summary>
        static void MakeItemWatermarkIfNeed(XmlClassifier ctrl, string watermark = null) {
            if (string.IsNullOrEmpty(watermark)) {
                ctrl.ItemWatermark = null;
                return;
            }
	        var watermarkBlock = ctrl.ItemWatermark as TextBlock;
			if (watermarkBlock != null && !String.IsNullOrEmpty(watermarkBlock.Text) && watermarkBlock.Text == watermark) return;
            ctrl.ItemWatermark = new TextBlock {
                Text = watermark,
                FontStyle = FontStyles.Italic,
				Margin = new Thickness(4,4,0,0),
                Opacity = 0.5
			};
        }

		/// <summary>
		/// The text box style binds this to the enclosing XmlClassifier, so the callback runs once
		/// the template is applied and hands the control its text box. Focus changes of that box
		/// raise PropertyChanged for Focused, which has no dependency property of its own.
		/// </summary>
		public static readonly DependencyProperty GetPartProperty =
			DependencyProperty.RegisterAttached("GetPart", typeof (object), typeof (XmlClassifier),
				new PropertyMetadata((o, a) => {
					var editableTextBox = (TextBox) o;
					var ctrl = (XmlClassifier) a.NewValue;
					ctrl.PART_EditableTextBox = editableTextBox;
					editableTextBox.GotFocus += (sender, args) => ctrl.OnPropertyChanged("Focused");
					editableTextBox.LostFocus += (sender, args) => ctrl.OnPropertyChanged("Focused");
				}));
        
        public static object GetGetPart(UIElement element) {
            return element.GetValue(GetPartProperty);
        }

        public static void SetGetPart(UIElement element, object value) {
            element.SetValue(GetPartProperty, value);
        }

	    public object ExtBtnContent {
	        get { return GetValue(ExtBtnContentProperty); }
	        set { SetValue(ExtBtnContentProperty, value); }
	    }

	    public ICommand ExtBtnCommand {
	        get { return (ICommand) GetValue(ExtBtnCommandProperty); }
	        set { SetValue(ExtBtnCommandProperty, value); }
	    }

	    public object Watermark {
			get { return GetValue(WatermarkProperty); }
			set { SetValue(WatermarkProperty, value); }
		}

		public object ItemWatermark {
			get { return GetValue(ItemWatermarkProperty); }
			set { SetValue(ItemWatermarkProperty, value); }
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
		}

        /// <summary>
        /// Up, Down and Return are all marked handled, so the combo box never gets its own handling
        /// of them; other keys pass through untouched.
        /// </summary>
        private void XmlClassifier_OnPreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Return) return;
			e.Handled = true;
			// While the drop-down is closed, the list selection is first set to Value's position
			// in the full Items list. A Value not found there gives index -1, after which Down
			// moves to index 0.
			if (_listView != null) {
				// меняем выделение в списке классификатора
				if (!ComboBoxCtrl.IsDropDownOpen && Value != null && Items != null)
					_listView.SelectedIndex = Items.ToList().IndexOf(Value);

				// Up at index 0 and Down at the last index do nothing, and they do not open the
				// drop-down either.
				if (e.Key == Key.Up && _listView.SelectedIndex > 0) {
					ComboBoxCtrl.IsDropDownOpen = true;
					_listView.SelectedIndex--;
					_listView.ScrollIntoView(_listView.SelectedItem);
				}
				if (e.Key == Key.Down && _listView.SelectedIndex < _listView.Items.Count - 1) {
					ComboBoxCtrl.IsDropDownOpen = true;
					_listView.SelectedIndex++;
					_listView.ScrollIntoView(_listView.SelectedItem);
				}
			}
			if (e.Key == Key.Return) {
				// Выбираем элемент классификатора, если есть выделенный списке
				// если нет, а есть такое слово в списке классификации, то берем первое
				if (_listView != null && _listView.SelectedIndex >= 0) {
					// The selected index is applied to Items, not to the list shown, and an index
					// past the end of Items falls back to 0. DoLostFocus is raised when the chosen
					// item has text. With no selection, it is raised only when the drop-down is
					// closed and Value has non-empty text.
					var ind = _listView.SelectedIndex < Items.Count() ? _listView.SelectedIndex : 0;
					Value = Items.Any() ? Items.ToList()[ind] : null;
                    if (Value != null && Value.Value != null) 
                        OnDoLostFocus();
				}
                else if (!ComboBoxCtrl.IsDropDownOpen && Value != null && !string.IsNullOrEmpty(Value.Value)) {
                    OnDoLostFocus();
                }
				// The drop-down closes on every Return, whichever branch ran.
				ComboBoxCtrl.IsDropDownOpen = false;
			}
        }

		void ListView_OnInitialized(object sender, EventArgs e) {
			_listView = (ListView) sender;
		}

		void ListView_OnPreviewMouseUp(object sender, MouseButtonEventArgs e) {
			// The item selected at mouse-up becomes Value. Focusing the text box is queued on the
			// dispatcher, so it runs after the current input event has been processed.
			Value = (ClassifierItem)_listView.SelectedItem;
			ComboBoxCtrl.IsDropDownOpen = false;
		    Dispatcher.BeginInvoke((Action) delegate {
                if (PART_EditableTextBox != null) PART_EditableTextBox.Focus();
            });
		}

		void ListView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			// Scrolls the parent ScrollViewer by the negated wheel delta: one notch up (Delta 120)
			// lowers the offset by 120. The cast holds because the ListView is the ScrollViewer's
			// direct child in the template.
			var viewer = (ScrollViewer)_listView.Parent;
			viewer.ScrollToVerticalOffset(viewer.VerticalOffset - e.Delta);
		}

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

		private void XmlClassifier_OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
		    // Any mouse press inside the control, the side button and the list included, queues a
		    // focus of the text box to run after the press is processed.
		    Dispatcher.BeginInvoke((Action) delegate {
                if (PART_EditableTextBox != null) PART_EditableTextBox.Focus();
            });
		}

		public static FrameworkElement GetItemMouseOver(DependencyObject o) {
			return (FrameworkElement)o.GetValue(ItemMouseOverProperty);
		}

		public static void SetItemMouseOver(DependencyObject o, FrameworkElement value) {
			o.SetValue(ItemMouseOverProperty, value);
		}

		// Using a DependencyProperty as the backing store for ItemMouseOver.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ItemMouseOverProperty =
			DependencyProperty.RegisterAttached("ItemMouseOver", typeof(FrameworkElement), typeof(XmlClassifier), new PropertyMetadata((o, a) => {
			// Set on an element inside a list item, with the ListView as the value, this selects
			// that item's content in the list. A null list, or an element not templated by a
			// ListViewItem, is ignored.
			var ctrl = (ListView)a.NewValue;
			var tp = ((FrameworkElement)o).TemplatedParent as ListViewItem;
			if (ctrl == null || tp == null) return;
			ctrl.SelectedIndex = ctrl.Items.IndexOf(tp.Content);
		}));

    }

}
