using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using UpdateManager.Core;
using VELRENIA.RCD.View;

namespace VELRENIA.Utils
{
    public class ColumnDataGridBehavior: Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.AutoGeneratingColumn += this.OnAutoGeneratingColumn;

            this.AssociatedObject.ItemContainerGenerator.ItemsChanged += this.ItemContainerGeneratorItemsChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Unhooking both handlers stops the detached behavior from reacting to later changes
            // on the grid.
            this.AssociatedObject.AutoGeneratingColumn -= this.OnAutoGeneratingColumn;

            this.AssociatedObject.ItemContainerGenerator.ItemsChanged -= this.ItemContainerGeneratorItemsChanged;
        }

        private void ItemContainerGeneratorItemsChanged(object sender, ItemsChangedEventArgs e)
        {

            // Columns are built only once. After any column exists, including one declared in
            // XAML, later item changes leave the columns as they are.
            if (this.AssociatedObject.Columns.Any()) { return; }

            // Covariance lets a List<SomeClass> pass this cast, but a collection of value types
            // such as List<int> does not, so it gets no columns.
            var enumerable = this.AssociatedObject.ItemsSource as IEnumerable<object>;

            if (enumerable == null) { return; /* Unknow itemsSource type to create columns*/ }

            // The element type is read from the collection's own type, for example List<Meter>
            // gives Meter. Single throws if that type has no generic argument or more than one.
            var properties = TypeDescriptor.GetProperties(
                            enumerable.GetType().GetGenericArguments().Single());
                                                                  
            foreach (var p in properties.OfType<PropertyDescriptor>())
            {
                // A null preset means the property has no usable DisplayName, so it gets no
                // column.
                var vp = p.ToColumnViewPreset();

                if (vp != null)
                {
                    var stringFormat = vp.StringFormat ?? "";
                    // Read-only properties bind one way so the grid never tries to write them. All
                    // other properties write edits back.
                    var bindingMode = p.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;

                    if (p.PropertyType == typeof(bool))
                    {
                        this.AssociatedObject.Columns.Add(new DataGridCheckBoxColumn
                        {
                            Binding = new Binding { Path = new PropertyPath(p.Name), Mode = bindingMode },
                            Header = vp.ColumnName,
                            Width = new DataGridLength(1, DataGridLengthUnitType.Auto)
                        });
                    }
                    else if (p.PropertyType.IsEnum)
                    {
                        // The combo box lists description strings, one per enum value in
                        // GetEnumValues order, rather than the values themselves. The
                        // selected-item binding therefore goes through EnumDescriptionConverter.
                        var view = (from object item in p.PropertyType.GetEnumValues()
                                    select Package.GetEnumDescription(item as Enum)).ToList();

                        var column = new DataGridComboBoxColumn
                        {
                            ItemsSource = view as IEnumerable,
                            SelectedItemBinding = new Binding { Path = new PropertyPath(p.Name), Mode = bindingMode, Converter = new EnumDescriptionConverter(), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged},
                            Header = vp.ColumnName,
                            Width = new DataGridLength(1, DataGridLengthUnitType.Auto)
                        };

                        this.AssociatedObject.Columns.Add(column);
                    }
                    else
                    {
                        this.AssociatedObject.Columns.Add(new DataGridTextColumn
                        {
                            Binding = new Binding { Path = new PropertyPath(p.Name), Mode = bindingMode, StringFormat = stringFormat},
                            Header = vp.ColumnName,
                            Width = new DataGridLength(1, DataGridLengthUnitType.Auto)
                        });
                    }
                }
            }

        }

        private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Cancel = true;
        }

    }
}
