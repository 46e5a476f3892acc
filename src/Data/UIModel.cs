/*
 * Holds one table row for data binding: up to twenty string columns exposed as the bindable
 * properties Column0 to Column19, plus an optional image built from raw bytes. SetColumnProperties
 * registers each column's metadata (name, type, not-null and primary-key flags) under an index and
 * ties that index to the bindable property with the same number. Writing a column, through
 * SetColumnValue or its property, raises PropertyChanged, and the handler flags that column as
 * dirty. Callers therefore load the values, call ResetDirtyState, and read GetEditedProperties
 * after edits. CreateNew copies the schema but not the values into a fresh model.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syrovex.Data
{
    internal class UIModel : BindableObject
    {
        public UIModel()
        {
            // Subscribing here routes every value change through UIModel_PropertyChanged,
            // including the first load through SetColumnValue, which is why ResetDirtyState is
            // needed after loading.
            PropertyChanged += UIModel_PropertyChanged;

            // List position is the column index: SetColumnProperties(i, ...) takes
            // propertyMappings[i], so index 3 always binds to Column3. The list is static, and
            // each constructor call assigns it again.
            propertyMappings = new List<BindableProperty>
            {
                Column0Property,
                Column1Property,
                Column2Property,
                Column3Property,
                Column4Property,
                Column5Property,
                Column6Property,
                Column7Property,
                Column8Property,
                Column9Property,
                Column10Property,
                Column11Property,
                Column12Property,
                Column13Property,
                Column14Property,
                Column15Property,
                Column16Property,
                Column17Property,
                Column18Property,
                Column19Property
            };
        }

        /// <summary>
        /// Flags the registered column whose bindable property has the changed name. Changes to
        /// ImageColumn match no entry and flag nothing, and columns never registered are not in
        /// colProps, so they cannot be flagged.
        /// </summary>
        private void UIModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (int x in colProps.Keys)
                if (colProps[x].propValue.PropertyName == e.PropertyName)
                {
                    colProps[x].isDirty = true;
                    // Each registered index holds a distinct bindable property, so at most one
                    // entry can match.
                    break;
                }
        }

        /// <summary>
        /// Call after the first values are loaded so that loading does not count as an edit.
        /// </summary>
        public void ResetDirtyState()
        {
            foreach (int x in colProps.Keys)
                colProps[x].isDirty = false;
        }

        /// <summary>
        /// Returns the metadata, not the values, of the flagged columns, in dictionary enumeration
        /// order. The list is empty when nothing changed, and each entry's propValue can be passed
        /// to GetValue to read the new value.
        /// </summary>
        public List<column_properties> GetEditedProperties()
        {
            var l = new List<column_properties>();
            foreach (int x in colProps.Keys)
                if (colProps[x].isDirty) l.Add(colProps[x]);
            return l;
        }

        /// <summary>
        /// Joins the names of the primary-key columns, each in square brackets, with ", ". For
        /// columns id (pk), code (pk) and name it yields "[id], [code]"; with no key column it
        /// returns an empty string.
        /// </summary>
        public string PrimaryKeyString()
        {
            string pkString = "";
            foreach (int x in colProps.Keys)
                if (colProps[x].ispk)
                    if (pkString != "") pkString += ", [" + colProps[x].name + "]";
                    else pkString = "[" + colProps[x].name + "]";
            return pkString;
        }

        /// <summary>
        /// Only the exact, case-sensitive type "text" counts as non-numeric, so "integer", "real",
        /// "blob" and even "TEXT" all return true. An unregistered index throws
        /// KeyNotFoundException.
        /// </summary>
        public bool ColumnIsNumber(int index)
        {
            return colProps[index].type != "text";
        }

        public bool ColumnIsReadOnly(int index)
        {
            // Key columns and blob columns are both treated as not editable.
            return colProps[index].ispk || colProps[index].type == "blob";
        }

        public void SetColumnValue(int index, object obj)
        {
            column_properties cp = colProps[index];
            // BindableObject raises PropertyChanged when the stored value changes, so this call
            // marks the column dirty. An unregistered index throws at the lookup above before any
            // value is set.
            SetValue(cp.propValue, obj);
        }



        public int NumberOfColumns
        {
            get
            {
                return _numberOfColumns;
            }
            set
            {
                // Values above MAX_COLUMNS (20) are ignored silently and the previous count is
                // kept; negative values are accepted.
                if (value <= MAX_COLUMNS)
                    _numberOfColumns = value;
            }
        }

        public string Table { get; set; }
        /// <summary>
        /// Matches the twenty entries in propertyMappings; both SetColumnProperties and
        /// NumberOfColumns check against it.
        /// </summary>
        int MAX_COLUMNS = 20;
        int _numberOfColumns = 0;

        /// <summary>
        /// Column metadata keyed by column index. Only SetColumnProperties fills it and every
        /// lookup reads it, so an index must be registered before use.
        /// </summary>
        Dictionary<int, column_properties> colProps = new Dictionary<int, column_properties>();
        private static List<BindableProperty> propertyMappings = null;

        /// <summary>
        /// Raw image data; ImageColumn builds its ImageSource from these bytes on first read.
        /// </summary>
        public byte[] ImageBytes = null;

        public long RowID { get; set;}

        public ImageSource ImageColumn
        {
            get
            {
                // Without bytes the getter returns null, even if a value was set through the
                // setter.
                if (ImageBytes == null)
                    return null;
                else
                {
                    // Caches the built ImageSource in the bindable property so later reads reuse
                    // it. Replacing ImageBytes later does not rebuild the image unless ImageColumn
                    // is first set to null.
                    var im = (ImageSource)GetValue(ImageColumnProperty);
                    if (im == null)
                    {
                        // The factory opens a fresh MemoryStream over the bytes each time the
                        // image is loaded, so loads never share a stream position.
                        im = ImageSource.FromStream(() => new System.IO.MemoryStream(ImageBytes));
                        SetValue(ImageColumnProperty, im);
                    }
                    return im;
                }
            }
            set => SetValue(ImageColumnProperty, value);
        }

        public string Column0
        {
            get => (string)GetValue(Column0Property);
            set => SetValue(Column0Property, value);
        }

        public string Column1
        {
            get => (string)GetValue(Column1Property);
            set => SetValue(Column1Property, value);
        }

        public string Column2
        {
            get => (string)GetValue(Column2Property);
            set => SetValue(Column2Property, value);
        }

        public string Column3
        {
            get => (string)GetValue(Column3Property);
            set => SetValue(Column3Property, value);
        }

        public string Column4
        {
            get => (string)GetValue(Column4Property);
            set => SetValue(Column4Property, value);
        }

        public string Column5
        {
            get => (string)GetValue(Column5Property);
            set => SetValue(Column5Property, value);
        }

        public string Column6
        {
            get => (string)GetValue(Column6Property);
            set => SetValue(Column6Property, value);
        }

        public string Column7
        {
            get => (string)GetValue(Column7Property);
            set => SetValue(Column7Property, value);
        }

        public string Column8
        {
            get => (string)GetValue(Column8Property);
            set => SetValue(Column8Property, value);
        }

        public string Column9
        {
            get => (string)GetValue(Column9Property);
            set => SetValue(Column9Property, value);
        }

        public string Column10
        {
            get => (string)GetValue(Column10Property);
            set => SetValue(Column10Property, value);
        }

        public string Column11
        {
            get => (string)GetValue(Column11Property);
            set => SetValue(Column11Property, value);
        }

        public string Column12
        {
            get => (string)GetValue(Column12Property);
            set => SetValue(Column12Property, value);
        }

        public string Column13
        {
            get => (string)GetValue(Column13Property);
            set => SetValue(Column13Property, value);
        }

        public string Column14
        {
            get => (string)GetValue(Column14Property);
            set => SetValue(Column14Property, value);
        }

        public string Column15
        {
            get => (string)GetValue(Column15Property);
            set => SetValue(Column15Property, value);
        }

        public string Column16
        {
            get => (string)GetValue(Column16Property);
            set => SetValue(Column16Property, value);
        }

        public string Column17
        {
            get => (string)GetValue(Column17Property);
            set => SetValue(Column17Property, value);
        }

        public string Column18
        {
            get => (string)GetValue(Column18Property);
            set => SetValue(Column18Property, value);
        }

        public string Column19
        {
            get => (string)GetValue(Column19Property);
            set => SetValue(Column19Property, value);
        }

        /// <summary>
        /// The names taken from these expressions (Column0, Column1 and so on) are what
        /// UIModel_PropertyChanged compares against. Defaults are an empty string for the columns
        /// and null for the image.
        /// </summary>
        public static readonly BindableProperty ImageColumnProperty = BindableProperty.Create<UIModel, ImageSource>(p => p.ImageColumn, null, BindingMode.OneWay);
        public static readonly BindableProperty Column0Property = BindableProperty.Create<UIModel, string>(p => p.Column0, "", BindingMode.OneWay);
        public static readonly BindableProperty Column1Property = BindableProperty.Create<UIModel, string>(p => p.Column1, "", BindingMode.OneWay);
        public static readonly BindableProperty Column2Property = BindableProperty.Create<UIModel, string>(p => p.Column2, "", BindingMode.OneWay);
        public static readonly BindableProperty Column3Property = BindableProperty.Create<UIModel, string>(p => p.Column3, "", BindingMode.OneWay);
        public static readonly BindableProperty Column4Property = BindableProperty.Create<UIModel, string>(p => p.Column4, "", BindingMode.OneWay);
        public static readonly BindableProperty Column5Property = BindableProperty.Create<UIModel, string>(p => p.Column5, "", BindingMode.OneWay);
        public static readonly BindableProperty Column6Property = BindableProperty.Create<UIModel, string>(p => p.Column6, "", BindingMode.OneWay);
        public static readonly BindableProperty Column7Property = BindableProperty.Create<UIModel, string>(p => p.Column7, "", BindingMode.OneWay);
        public static readonly BindableProperty Column8Property = BindableProperty.Create<UIModel, string>(p => p.Column8, "", BindingMode.OneWay);
        public static readonly BindableProperty Column9Property = BindableProperty.Create<UIModel, string>(p => p.Column9, "", BindingMode.OneWay);
        public static readonly BindableProperty Column10Property = BindableProperty.Create<UIModel, string>(p => p.Column10, "", BindingMode.OneWay);
        public static readonly BindableProperty Column11Property = BindableProperty.Create<UIModel, string>(p => p.Column11, "", BindingMode.OneWay);
        public static readonly BindableProperty Column12Property = BindableProperty.Create<UIModel, string>(p => p.Column12, "", BindingMode.OneWay);
        public static readonly BindableProperty Column13Property = BindableProperty.Create<UIModel, string>(p => p.Column13, "", BindingMode.OneWay);
        public static readonly BindableProperty Column14Property = BindableProperty.Create<UIModel, string>(p => p.Column14, "", BindingMode.OneWay);
        public static readonly BindableProperty Column15Property = BindableProperty.Create<UIModel, string>(p => p.Column15, "", BindingMode.OneWay);
        public static readonly BindableProperty Column16Property = BindableProperty.Create<UIModel, string>(p => p.Column16, "", BindingMode.OneWay);
        public static readonly BindableProperty Column17Property = BindableProperty.Create<UIModel, string>(p => p.Column17, "", BindingMode.OneWay);
        public static readonly BindableProperty Column18Property = BindableProperty.Create<UIModel, string>(p => p.Column18, "", BindingMode.OneWay);
        public static readonly BindableProperty Column19Property = BindableProperty.Create<UIModel, string>(p => p.Column19, "", BindingMode.OneWay);

        /// <summary>
        /// Copies each registered column's metadata, the column count and the table name. Values,
        /// ImageBytes and RowID are not copied, and the new model starts with every dirty flag
        /// cleared.
        /// </summary>
        internal UIModel CreateNew()
        {
            var newMdl = new UIModel();
            foreach(int x in colProps.Keys)
            {
                var c = colProps[x];
                newMdl.SetColumnProperties(x, c.name, c.type, c.notnull, c.ispk);
            }

            newMdl.NumberOfColumns = NumberOfColumns;
            newMdl.Table = Table;
            return newMdl;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an index that was never registered.
        /// </summary>
        internal column_properties GetColumnProperties(int i)
        {
            return colProps[i];
        }

        internal void SetColumnProperties(int i, string col_name, string col_type, bool col_notnull, bool col_ispk)
        {
            column_properties c;
            // Indexes of 20 or more are dropped silently; a negative index fails at the
            // propertyMappings lookup below.
            if (i >= MAX_COLUMNS)
                return;

            // Registering an index again replaces its entry, which also clears its dirty flag.
            c = new column_properties();
            c.name = col_name;
            c.type = col_type;
            c.notnull = col_notnull;
            c.ispk = col_ispk;
            c.isDirty = false;
            c.propValue = propertyMappings[i];
            colProps[i] = c;
        }
    }
}
