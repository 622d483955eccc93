/*
 * Lets a grid column be hidden without losing its width. Changing Visible re-coerces Width, and
 * the coercion returns 0 while the column is hidden and the column's own width otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace SendToDigipoort.Classes
{
    /// <summary>
    /// ColumnDefinition that can be hidden: while Visible is false its width is 0
    /// </summary>
    public class ColumnDefinitionExtended : ColumnDefinition
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool),
            typeof(ColumnDefinitionExtended), new PropertyMetadata(true, onVisibleChanged));

        static ColumnDefinitionExtended()
        {
            // Width keeps a default of one star, and every Width value now passes through
            // coerceWidth. Coercion leaves the base value untouched, so setting Visible back to
            // true brings back the width that was set before hiding, for example 2*.
            WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, coerceWidth));
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        private static void onVisibleChanged(DependencyObject oColumn, DependencyPropertyChangedEventArgs e)
        {
            oColumn.CoerceValue(WidthProperty);
        }

        private static object coerceWidth(DependencyObject oColumn, object oWidth)
        {
            return ((ColumnDefinitionExtended)oColumn).Visible ? oWidth : new GridLength(0);
        }
    }
}
