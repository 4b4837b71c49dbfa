/*
 * Parses CSV text into Line objects in one pass. ReadText walks the characters, collecting the
 * current cell in a StringBuilder and the finished cells of the line in a list. It hands both to
 * EndLine at each line break and once more at the end. EndLine freezes the cells into a Line and
 * resets both buffers, so the same two buffers serve every line. Lines are then read back by index
 * through lineCount and GetLine, and cells through cellCount and GetCell.
 */
using System.Collections.Generic;
using System.Text;

namespace MS.LitCSV
{
    /// <summary>
    /// Reads CSV text: cells separated by commas, lines by LF or CRLF. A double-quoted cell may hold
    /// commas, line breaks and doubled quotes ("" for one quote). A line break at the end of the text
    /// makes no empty last line.
    /// </summary>
    public class CSVReader
    {
        private readonly List<Line> _lines = new List<Line>();

        public static CSVReader ReadText(string text)
        {
            var reader = new CSVReader();
            var cells = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            // A leading U+FEFF byte order mark is skipped so it does not end up in the first cell;
            // a null text throws on text.Length here.
            var i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
            for (; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        cell.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        // Inside quotes a doubled quote stands for one quote, and i skips its
                        // second half: "a""b",c gives the cells a"b and c.
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        // A single quote ends quoted mode but not the cell, so characters after it
                        // are appended until the next comma or break.
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    // A quote opens quoted mode anywhere in a cell and is not kept: ab"c,d"e reads
                    // as the one cell abc,de.
                    quoted = true;
                }
                else if (c == ',')
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    // CR followed by LF counts as one break; a lone CR or a lone LF also ends the
                    // line, and an empty line gives a Line with one empty cell.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    reader.EndLine(cells, cell);
                }
                else
                {
                    cell.Append(c);
                }
            }
            // Only a last line holding text or a comma is ended, so text ending in a break adds no
            // empty Line, while "a," ends as the cells a and an empty one.
            if (cells.Count > 0 || cell.Length > 0)
            {
                reader.EndLine(cells, cell);
            }
            return reader;
        }

        private void EndLine(List<string> cells, StringBuilder cell)
        {
            cells.Add(cell.ToString());
            cell.Clear();
            // The array is a copy, so clearing the list next leaves the Line intact.
            _lines.Add(new Line(cells.ToArray()));
            cells.Clear();
        }

        public int lineCount { get { return _lines.Count; } }

        public Line GetLine(int index)
        {
            // An index outside 0 to lineCount - 1 throws from the list indexer.
            return _lines[index];
        }
    }

    public class Line
    {
        private readonly string[] _cells;

        internal Line(string[] cells)
        {
            _cells = cells;
        }

        public int cellCount { get { return _cells.Length; } }

        public string GetCell(int index)
        {
            return _cells[index];
        }
    }
}
