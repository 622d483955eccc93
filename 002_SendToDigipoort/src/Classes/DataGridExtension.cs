/*
 * Extension helpers for a WPF DataGrid and a DataTable. The two grid methods queue a
 * select-then-scroll step on the grid's dispatcher. ToCsv writes a header row of column names and
 * then one line per row, joined by the given separator, quoting only the values that need it.
 */
using System;
using System.Windows.Controls;
using System.Data;
using System.IO;

namespace SendToDigipoort.Classes
{
    internal static class ElementExtensions
    {
        public static void selectAndScrollLast(this DataGrid sender)
        {
            // BeginInvoke queues the work and returns at once, so the selection happens later on
            // the grid's dispatcher. On an empty grid Count - 1 is -1, which means no selected
            // row.
            sender.Dispatcher.BeginInvoke(new Action(() =>
            {
                sender.SelectedIndex = sender.Items.Count - 1;
                // Refreshing layout first makes ScrollIntoView work from current row positions.
                sender.UpdateLayout();
                sender.ScrollIntoView(sender.SelectedItem);
            }));
        }
        public static void selectAndScrollSpecific(this DataGrid sender, int intIndex)
        {
            sender.Dispatcher.BeginInvoke(new Action(() =>
            {
                sender.SelectedIndex = intIndex;
                sender.UpdateLayout();
                sender.ScrollIntoView(sender.SelectedItem);
            }));
        }
        public static void ToCsv(this DataTable dtDataTable, string strFilePath, string fieldSeparator)
        {
            // Passing false overwrites any existing file instead of appending to it.
            StreamWriter sw = new StreamWriter(strFilePath, false);
            for (int i = 0; i < dtDataTable.Columns.Count; i++)
            {
                // Header names are written as they are, without the quoting that row values get.
                sw.Write(dtDataTable.Columns[i]);
                if (i < dtDataTable.Columns.Count - 1)
                {
                    sw.Write(fieldSeparator);
                }
            }
            sw.Write(sw.NewLine);
            foreach (DataRow dr in dtDataTable.Rows)
            {
                for (int i = 0; i < dtDataTable.Columns.Count; i++)
                {
                    // A DBNull value writes an empty field, but its separator is still written, so
                    // every line keeps the same column count.
                    if (!Convert.IsDBNull(dr[i]))
                    {
                        string value = dr[i].ToString();
                        if (value.Contains(fieldSeparator) || value.Contains("\"") || value.Contains("\n"))
                        {
                            // Embedded quotes are doubled and the value is wrapped, e.g. a"b,c
                            // becomes "a""b,c" when the separator is a comma.
                            value = "\"" + value.Replace("\"", "\"\"") + "\"";
                        }
                        sw.Write(value);
                    }
                    if (i < dtDataTable.Columns.Count - 1)
                    {
                        sw.Write(fieldSeparator);
                    }
                }
                sw.Write(sw.NewLine);
            }
            sw.Close();
        }
    }
}
