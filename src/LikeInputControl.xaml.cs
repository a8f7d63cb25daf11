/*
 * A WPF control that wraps an editable combo box with a drop-down list view of entity presenters,
 * for picking one entity from a loaded set. Items arrive through the Presenter's
 * ItemsLoaderCaller, whose callback EntityToPresenter fills DbItems and sets NoChildren. A pick by
 * Enter or by mouse goes through DbSelectedItem into Value, and Enter then moves keyboard focus to
 * the NextFocusControl target. Handlers share a few flags: _onTextInput links typed input to the
 * match search and the next selection change, _mouseClicked tells a click from keyboard movement,
 * and _textContainer is filled by the ExtractTextContainer attached property for MoveFocus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CladrBrowser.Annotations;
using CladrBrowser.DbModel;
using CladrBrowser.Interfaces;

namespace CladrBrowser
{
    /// <summary>
    ///     Представление элемента выбора адреса с функцией поиска по совпадению
    /// </summary>
    public partial class LikeInputControl: INotifyPropertyChanged
    {
        /// <summary>
        /// Registered without metadata, so the value is 0 until set.
        /// </summary>
        public static readonly DependencyProperty MinSearchTextLenghtProperty =
            DependencyProperty.Register("MinSearchTextLenght", typeof(int), typeof(LikeInputControl));

        /// <summary>
        /// Defaults to false; the CLR setter is private, so outside code can only read it.
        /// </summary>
        public static readonly DependencyProperty ValueFromDBaseProperty =
            DependencyProperty.Register("ValueFromDBase", typeof(bool), typeof(LikeInputControl));

        public static DependencyProperty OwnerProperty =
         DependencyProperty.Register("Owner", typeof(IEntity), typeof(LikeInputControl),
                                     new PropertyMetadata(
                                         (o, e) =>
                                         {
                                             // A new owner reloads the items and asks the
                                             // presenter for its default value under that owner.
                                             var ctrl = (LikeInputControl)o;
                                             var owner = (IEntity)e.NewValue;
                                             var presenter = ctrl.Presenter;
                                             if (presenter == null)
                                                 return;

                                             presenter.ItemsLoaderCaller(owner, ctrl.EntityToPresenter);
                                             presenter.SetDefaultValueByOwner(owner, entity => ctrl.Value = entity);
                                         }));

        public static DependencyProperty ChildProperty =
         DependencyProperty.Register("Child", typeof(IEntity), typeof(LikeInputControl),
                                     new PropertyMetadata(
                                         (o, e) =>
                                         {
                                         }));

        public static DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(IEntity), typeof(LikeInputControl),
                                    new PropertyMetadata(null,
                                        (o, e) =>
                                        {
                                        },
                                        (o, value) =>
                                        {
                                            // Coercion of a null Value also blanks the combo box's
                                            // visible text, so clearing the selection clears what
                                            // the user sees; the value itself passes through
                                            // unchanged.
                                            if (value == null)
                                                ((LikeInputControl)o).ComboBoxCtrl.Text = "";
                                            return value;
                                        }));

        public static DependencyProperty ForeignProperty =
            DependencyProperty.Register("Foreign", typeof(IEntity), typeof(LikeInputControl),
                new PropertyMetadata((o, e) =>
                {
                    // When Foreign changes, the presenter resolves the matching entity and the
                    // callback stores it in Value; a null Foreign or a missing Presenter leaves
                    // Value as it was.
                    LikeInputControl ctrl = (LikeInputControl)o;
                    IEntity foreign = (IEntity)e.NewValue;
                    IEntityPresenter presenter = ctrl.Presenter;
                    if (foreign == null || presenter == null)
                        return;

                    presenter.GetValueByForeign(foreign, entity =>
                    {
                        ctrl.Value = entity;
                    });
                }));

        /// <summary>
        /// The coerce callback keeps an IEntityPresenter as it is and unwraps an
        /// ObjectDataProvider to its ObjectInstance.
        /// </summary>
        public static DependencyProperty PresenterProperty =
            DependencyProperty.Register("Presenter", typeof(IEntityPresenter), typeof(LikeInputControl),
                                         new PropertyMetadata(null, (o, e) =>
                                                                        {
                                                                        },
                                                                        (o, e) => e is ObjectDataProvider ? ((ObjectDataProvider)e).ObjectInstance : e));

        public static DependencyProperty UseAlternativeLoaderProperty =
            DependencyProperty.Register("UseAlternativeLoader", typeof(bool), typeof(LikeInputControl),
                                        new PropertyMetadata((o, e) =>
                                        {
                                            var ctrl = (LikeInputControl) o;
                                            var value = (bool) e.NewValue;
                                            // Turning the alternative loader off empties both
                                            // lists, locking the cache before the match list.
                                            if (!value)
                                            {
                                                lock (ctrl._itemsCache)
                                                {
                                                    lock (ctrl._itemsMatch)
                                                    {
                                                        ctrl._itemsCache.Clear();
                                                        ctrl._itemsMatch.Clear();
                                                    }
                                                }
                                                return;
                                            }

                                            var presenter = ctrl.Presenter;
                                            if (presenter == null)
                                                return;

                                            // The loader is given the owner of the current Value,
                                            // or null when there is no Value, and the callback
                                            // replaces _itemsCache with the returned list.
                                            var pPar = ctrl.Value != null ? ctrl.Value.GetOwner() : null;

                                            presenter.ItemsLoaderCaller(pPar, (list) => { lock (ctrl._itemsCache) ctrl._itemsCache = list; }, true);
                                        }));

        public static DependencyProperty DataLoadingProperty =
            DependencyProperty.Register("DataLoading", typeof(bool), typeof(LikeInputControl));

        /// <summary>
        /// Attached to an inner element, it stores that element in the referenced control's
        /// _textContainer, and MoveFocus later focuses that element instead of the control itself.
        /// </summary>
        public static readonly DependencyProperty ExtractTextContainerProperty =
            DependencyProperty.RegisterAttached("ExtractTextContainer", typeof(LikeInputControl), typeof(LikeInputControl),
                                                new PropertyMetadata((o, a) =>
                                                {
                                                    ((LikeInputControl)a.NewValue)._textContainer = (IInputElement)o;
                                                }));

        public static readonly DependencyProperty NextFocusControlProperty =
            DependencyProperty.RegisterAttached("NextFocusControl", typeof(FrameworkElement), typeof(LikeInputControl),
                                                new PropertyMetadata((o, a) =>
                                                {
                                                    // Only a TextBox gets a Return handler. On the
                                                    // LikeInputControl itself the value is just stored,
                                                    // and LikeInputControl_OnPreviewKeyDown reads it
                                                    // there.
                                                    var textBox = o as TextBox;
                                                    if (textBox == null)
                                                        return;

                                                    var next = a.NewValue as IInputElement;

                                                    // Each change of the property adds another handler
                                                    // with the target captured at that moment; earlier
                                                    // handlers stay attached.
                                                    textBox.KeyDown += (sender, args) =>
                                                    {
                                                        if (next == null) return;
                                                        if (args.Key != Key.Return) return;
                                                        MoveFocus(next);
                                                    };
                                                }));

        public static DependencyProperty HelpItemProperty =
            DependencyProperty.Register("HelpItem", typeof(ContentControl), typeof(LikeInputControl));


        /// <summary>
        /// Replaced as a whole by the alternative loader's callback, so unlike _itemsMatch it is
        /// not readonly.
        /// </summary>
        private List<IEntity> _itemsCache = new List<IEntity>();
        /// <summary>
        /// Set by PART_EditableTextBox_OnPreviewTextInput and reset by the next selection change of
        /// the text box.
        /// </summary>
        private bool _onTextInput;

        private readonly List<IEntity> _itemsMatch = new List<IEntity>();
        private ListView _listView;
        /// <summary>
        /// True only while the DbItems setter swaps the list and raises its notification.
        /// </summary>
        private bool _dbItemsChanging;
        private List<IEntityPresenter> _dbItems;
        private IEntityPresenter _dbSelectedItem;
        private string _text;
        private bool _noChildren;


        public LikeInputControl()
        {
            InitializeComponent();
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        protected virtual void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            EventHandler<TextChangedEventArgs> handler = this.TextChanged;
            if (handler != null) handler(sender, e);
        }


        /// <summary>
        ///     Количество букв в тексте для включения поиска по совпадению
        /// </summary>
        public int MinSearchTextLenght
        {
            get { return (int) GetValue(MinSearchTextLenghtProperty); }
            set { SetValue(MinSearchTextLenghtProperty, value); }
        }
        public List<IEntityPresenter> DbItems
        {
            get { return _dbItems; }
            set
            {
                // A list with the same reference, or with equal elements in the same order, is
                // ignored, so no notification is raised.
                if (_dbItems == value || _dbItems != null && value != null && _dbItems.SequenceEqual(value))
                    return;

                _dbItemsChanging = true;

                _dbItems = value;
#region Замена найденного элемента выделенным
                // An incoming item with the same Code as the current selection is replaced in
                // place by the selected presenter. For example, new list [A, B2, C] with selected
                // B of B2's code becomes [A, B, C], so DbItems.IndexOf(DbSelectedItem) still finds
                // it. The caller's list is changed in place.
                var selectedEntity = _dbSelectedItem;
                if (DbItems != null && selectedEntity != null)
                {
                    var code = selectedEntity.GetEntity().Code;
                    var firstEnt = _dbItems.FirstOrDefault(item => item.GetEntity().Code == code);
                    if (firstEnt != null)
                    {
                        var index = _dbItems.IndexOf(firstEnt);
                        _dbItems.Remove(firstEnt);
                        _dbItems.Insert(index, selectedEntity);
                    }
                }
#endregion

                PropertyChangedInvoker(@"DbItems");
                _dbItemsChanging = false;
            }
        }
        public IEntityPresenter DbSelectedItem
        {
            get { return _dbSelectedItem; }
            set
            {
                // A presenter whose entity IsEmpty is refused and the previous selection stays.
                if (_dbSelectedItem == value)
                    return;
                if (value != null && value.GetEntity().IsEmpty)
                    return;

                _dbSelectedItem = value;

                PropertyChangedInvoker(@"DbSelectedItem");
                // A null selection clears Value, which through its coercion also blanks the text.
                if (value == null)
                {
                    Value = null;
                    return;
                }

                // The presenter is updated with the entity before Value is set.
                Presenter.UpdateHostedEntity(value.GetEntity());
                Value = value.GetEntity();
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                // The value is mirrored into the combo box, and notifications are raised for both
                // Text and ValueFromDBase.
                if (value == _text) return;
                _text = value;
                PropertyChangedInvoker(@"Text");
                PropertyChangedInvoker(@"ValueFromDBase");
                ComboBoxCtrl.Text = value;
            }
        }

        /// <summary>
        ///     Признак наличия нижестоящий иерархии(Улица-дома, Регион-районы...)
        /// </summary>
        public bool NoChildren
        {
            get { return _noChildren; }
            set
            {
                if (_noChildren == value) return;
                _noChildren = value;
                PropertyChangedInvoker(@"NoChildren");
            }
        }

        public bool ValueFromDBase
        {
            get { return (bool) GetValue(ValueFromDBaseProperty); }
            private set { SetValue(ValueFromDBaseProperty, value); }
        }

        /// <summary>
        ///     Родительская сущность
        /// </summary>
        public IEntity Owner
        {
            get { return (IEntity) GetValue(OwnerProperty); }
            set { SetValue(OwnerProperty, value); }
        }

        public IEntity Child
        {
            get { return (IEntity) GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public IEntity Value
        {
            get { return (IEntity) GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public IEntity Foreign
        {
            get { return (IEntity) GetValue(ForeignProperty); }
            set { SetValue(ForeignProperty, value); }
        }


        public IEntityPresenter Presenter
        {
            get { return (IEntityPresenter) GetValue(PresenterProperty); }
            set { SetValue(PresenterProperty, value); }
        }

        public bool UseAlternativeLoader
        {
            get { return (bool) GetValue(UseAlternativeLoaderProperty); }
            set { SetValue(UseAlternativeLoaderProperty, value); }
        }

        public bool DataLoading
        {
            get { return (bool) GetValue(DataLoadingProperty); }
            set { SetValue(DataLoadingProperty, value); }}

        #region Индикатор прогресса
        private int _progressValue;
        private int _progressMax;
        private string _progressText;

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                // The notification is raised on every assignment, even when the value does not
                // change.
                _progressValue = value; 
                PropertyChangedInvoker(@"ProgressValue");
            }
        }

        public int ProgressMax
        {
            get { return _progressMax; }
            set
            {
                _progressMax = value; 
                PropertyChangedInvoker(@"ProgressMax");
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value; 
                PropertyChangedInvoker(@"ProgressText");
            }
        }
        #endregion

        #region Присоединяемые свойства
        /// <summary>
        ///     Свойство-маркер для TextBox компонента выбора адреса, которому передаётся фокус ввода
        /// </summary>
        public static void SetExtractTextContainer(UIElement e, LikeInputControl value)
        {
            e.SetValue(ExtractTextContainerProperty, value);
        }
        private IInputElement _textContainer;

        public static void SetNextFocusControl(UIElement e, IInputElement value)
        {
            e.SetValue(NextFocusControlProperty, value);
        }
        #endregion

        public ContentControl HelpItem
        {
            get { return (ContentControl) GetValue(HelpItemProperty); }
            set { SetValue(HelpItemProperty, value); }
        }

        /// <summary>
        /// Used as the ItemsLoaderCaller callback; it turns loaded entities into presenters for the
        /// drop-down.
        /// </summary>
        private void EntityToPresenter(List<IEntity> dbEntities)
        {
            var pPresenter = this.Presenter;
            if (pPresenter == null)
                throw new Exception("Необходимо задать представление для LikeInputControl");

            // Rebuilding is skipped when the counts match and every incoming Code already exists
            // in DbItems. For example, current [A, B] and incoming [B, A] keep the old order.
            if (this.DbItems != null && this.DbItems.Count == dbEntities.Count
                && dbEntities.All(e => this.DbItems.Exists(i => i.GetEntity().Code == e.Code)))
                return;

            var pType = pPresenter.GetType();
            var pEntityType = pPresenter.EntityType;

            // Only entities of the presenter's EntityType are kept. Each reuses its own Presenter,
            // or a new instance of the same presenter type is built with the entity as the
            // constructor argument.
            var pList = dbEntities.Where(pEntityType.IsInstanceOfType)
                                  .Select(item =>
                                              {
                                                  var pres = item.Presenter;
                                                  if (pres == null)
                                                      return (IEntityPresenter)Activator.CreateInstance(pType, item);
                                                  return pres;
                                              })
                                  .ToList();

            this.DbItems = pList;
            // True whenever the filtered list is empty, including when entities arrived but none
            // had the right type.
            this.NoChildren = pList.Count == 0;
        }

        #region Члены INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void PropertyChangedInvoker(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void PART_EditableTextBox_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Runs only on the first selection change after typed input, then clears the flag.
            if (!_onTextInput)
                return;
            _onTextInput = false;

            var tb = (TextBox)sender;
            if (tb.SelectionLength == 0) return;//Таким образом убираем триггерное выделение текста
            // Collapses the selection to a caret at the end. For example, "Abcdef" with "def"
            // selected ends with the caret at 6 and nothing selected.
            tb.Select(string.IsNullOrEmpty(tb.Text) ? 0 : tb.Text.Length, 0);
        }

        private void PART_EditableTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            _onTextInput = true;
        }

        private void PART_EditableTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            var text = tb.Text;
            // Only the first period counts. Text before it is lowercased, and the first letter
            // after it is uppercased.
            if (text.Contains(@"."))
            {
                //Заглавная первая буква после точки, до точки строчные
                var splitter = text.IndexOf(@".");
                // splitter is always less than Length, so a trailing period gives an empty
                // fraction and no change.
                var fraction = text.Length > splitter ? text.Substring(splitter + 1) : string.Empty;
                var foundChar = fraction.FirstOrDefault(char.IsLetter);
                if (fraction.Length > 0 && foundChar != default(char))
                {
                    var index = fraction.IndexOf(foundChar);
                    var caret = tb.CaretIndex;
                    // Example: "ST.main" gives splitter 2, fraction "main" and index 0, so the
                    // result is "st." + "" + "M" + "ain" = "st.Main".
                    tb.Text = string.Format(@"{0}{1}{2}{3}", text.Substring(0, splitter + 1).ToLower(), fraction.Substring(0, index), char.ToUpper(fraction[index]), fraction.Length > index ? fraction.Substring(index + 1) : null);
                    // Assigning Text resets the caret, so the earlier position is restored.
                    tb.CaretIndex = caret;
                }
            }
            else if (text.Length > 0 && char.IsLower(text[0]))
            {
                //Заглавная первая буква
                var caret = tb.CaretIndex;
                // Without a period, only a lowercase first character is raised. For example, "abc"
                // becomes "Abc".
                tb.Text = string.Format(@"{0}{1}", char.ToUpper(text[0]), text.Length > 1 ? text.Substring(1) : null);
                tb.CaretIndex = caret;
            }

            // Typed text of MinSearchTextLenght letters or more narrows the list to the matches;
            // text written by the code, and a text equal to the shown text of a current item (the
            // combo box's completion or a pick), start no search.
            if (_onTextInput && text.Length >= MinSearchTextLenght
                && (DbItems == null || !DbItems.Exists(item => item.Text == text)))
                Presenter.LikeSearcherCaller(text, Owner, EntityToPresenter);
        }

        public void LoadRegions()
        {
            var presenter = Presenter;
            if (presenter == null) return;

            // A null owner asks for the top level of the hierarchy. The results go to
            // EntityToPresenter, and false is passed where the alternative loader passes true.
            presenter.ItemsLoaderCaller(null, EntityToPresenter, false);
        }

        private void ClearButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Only the combo box text is cleared here; DbSelectedItem is not touched.
            ComboBoxCtrl.Text = String.Empty;
        }

        private void LikeInputControl_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Listener for Up\Down\Enter keys
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Return)
            {
                // Up, Down and Return are marked handled so the combo box's own key handling does
                // not run.
                e.Handled = true;
                var pListView = _listView;
                if (pListView != null)
                {
                    // While the drop-down is closed, the list selection is first synced to
                    // DbSelectedItem so the arrows move from it. IndexOf gives -1 when the item is
                    // absent, which clears the list selection.
                    if (ComboBoxCtrl.IsDropDownOpen == false && DbSelectedItem != null && DbItems != null)
                    {
                        pListView.SelectedIndex = DbItems.IndexOf(DbSelectedItem);
                    }

                    // Up stops at index 0 and Down at the last item, and each step opens the
                    // drop-down. Down from -1 selects item 0.
                    if (e.Key == Key.Up && pListView.SelectedIndex > 0)
                    {
                        ComboBoxCtrl.IsDropDownOpen = true;
                        pListView.SelectedIndex--;
                    }

                    if (e.Key == Key.Down && pListView.SelectedIndex < pListView.Items.Count - 1)
                    {
                        ComboBoxCtrl.IsDropDownOpen = true;
                        pListView.SelectedIndex++;
                    }
                }

                if (e.Key == Key.Return)
                {
                    if (pListView != null && DbItems != null)
                    {
                        // An out-of-range list index falls back to the first item. For example,
                        // SelectedIndex -1 with 3 items picks item 0, and an empty DbItems selects
                        // null, which clears Value.
                        var index = pListView.SelectedIndex >= 0 && pListView.SelectedIndex < DbItems.Count ? pListView.SelectedIndex : 0;
                        var selected = DbItems.Count > 0 ? DbItems[index] : null;
                        DbSelectedItem = selected;
                    }
                    ComboBoxCtrl.IsDropDownOpen = false;

                    // The focus target comes from NextFocusControl attached to this control;
                    // sender is cast, so the handler must be hooked on a LikeInputControl.
                    MoveFocus((IInputElement)((LikeInputControl)sender).GetValue(LikeInputControl.NextFocusControlProperty));
                }
            }
        }

        private static void MoveFocus(IInputElement next)
        {
            // A LikeInputControl target gets focus on its registered text container rather than on
            // itself; a null target changes nothing.
            var pLIC = next as LikeInputControl;
            if (pLIC != null)
            {
                Keyboard.Focus(pLIC._textContainer);
            }
            else if (next != null)
            {
                Keyboard.Focus(next);
            }
        }

        private bool _mouseClicked;

        /// <summary>
        /// Marks the next selection change as coming from a click rather than keyboard movement.
        /// </summary>
        private void ListView_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Handling user clicking
            _mouseClicked = true;
        }

        /// <summary>
        /// A click that changed no selection, as on the selected item, leaves no mark for a later
        /// keyboard move or list refresh.
        /// </summary>
        private void ListView_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseClicked = false;
        }

        private void ListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pListView = (ListView) sender;
        
            if (_mouseClicked && pListView.SelectedIndex >= 0)
            {
                _mouseClicked = false;
                // A click commits the item and closes the drop-down. SelectedIndex indexes DbItems
                // directly, so the list must show DbItems in the same order.
                DbSelectedItem = DbItems[pListView.SelectedIndex];
                ComboBoxCtrl.IsDropDownOpen = false;
            }
            else
            {
                // Keyboard movement only scrolls the newly selected item into view, without
                // committing it.
                if (e.AddedItems.Count > 0)
                    pListView.ScrollIntoView(e.AddedItems[0]);
            }
        }

        private void ListView_OnInitialized(object sender, EventArgs e)
        {
            // Until the list view is initialized, key handling skips list navigation and Enter
            // keeps the current selection.
            _listView = (ListView)sender;
        }
    }
}
