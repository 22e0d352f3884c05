/*
 * Loads a CSV from Resources and turns it into rows of typed values. Read strips a leading
 * byte-order mark, has Split cut the text into records of cells, and takes the first record as
 * column names. It then builds one dictionary per later record, passing each cell through Parse. A
 * missing asset logs a warning and, like an empty file, yields an empty list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// Reads a CSV TextAsset: one dictionary per row, keyed by the header; ints and floats come back boxed.
public static class CSVReader
{
    public static List<Dictionary<string, object>> Read(string file)
    {
        var list = new List<Dictionary<string, object>>();
        var data = Resources.Load<TextAsset>(file);
        if (data == null) {
            Debug.LogWarningFormat("CSVReader::Read - no file {0}", file);
            return list;
        }

        var records = Split(data.text.TrimStart('\uFEFF'));
        if (records.Count == 0) {
            return list;
        }

        var header = records[0];
        for (int i = 1; i < records.Count; i++) {
            var values = records[i];
            // A blank line splits into one empty cell, and it is skipped rather than turned into
            // an empty row.
            if (values.Count == 1 && values[0].Length == 0) {
                continue;
            }
            var entry = new Dictionary<string, object>();
            // Cells past the header's width are dropped, and missing trailing cells leave their
            // keys absent. A repeated column name keeps the later cell.
            for (int j = 0; j < header.Count && j < values.Count; j++) {
                entry[header[j]] = Parse(values[j]);
            }
            list.Add(entry);
        }
        return list;
    }

    private static object Parse(string value)
    {
        int n;
        // Integers are tried first, so "42" stays an int. "3.5" and "1e3" (the exponent is not
        // allowed by NumberStyles.Integer) become the floats 3.5 and 1000. "NaN" parses as a float
        // but is rejected and stays a string, like any other text. The invariant culture keeps the
        // dot as the decimal separator on every locale.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) {
            return n;
        }
        float f;
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && !float.IsNaN(f) && !float.IsInfinity(f)) {
            return f;
        }
        return value;
    }

    // Records of cells; a quoted cell may hold commas, line breaks and doubled quotes.
    private static List<List<string>> Split(string text)
    {
        var records = new List<List<string>>();
        var row = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            // Inside quotes only a quote is special: a doubled quote is kept as one literal quote,
            // and a single quote closes the quoted part. Commas and line breaks stay in the cell.
            if (quoted) {
                if (c != '"') {
                    cell.Append(c);
                }
                else if (i + 1 < text.Length && text[i + 1] == '"') {
                    cell.Append('"');
                    i++;
                }
                else {
                    quoted = false;
                }
            }
            else if (c == '"') {
                quoted = true;
            }
            else if (c == ',') {
                row.Add(cell.ToString());
                cell.Length = 0;
            }
            else if (c == '\n' || c == '\r') {
                // \r\n counts as one break, so Windows line endings add no empty records. A lone
                // \r or \n also ends a record.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') {
                    i++;
                }
                row.Add(cell.ToString());
                cell.Length = 0;
                records.Add(row);
                row = new List<string>();
            }
            else {
                cell.Append(c);
            }
        }
        // A final record without a trailing line break is still added. Text that ends in a line
        // break adds nothing more.
        if (cell.Length > 0 || row.Count > 0) {
            row.Add(cell.ToString());
            records.Add(row);
        }
        return records;
    }
}
