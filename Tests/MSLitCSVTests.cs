/*
 * Checks the CSV reader two ways: through the example component, which on start logs a "Line n"
 * header for each row and then each cell of both assigned text assets, and directly through
 * CSVReader.ReadText, where quoted cells may hold commas, doubled quotes and CRLF line breaks.
 */
using MS.LitCSV;
using MS.LitCSV.Examples;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class MSLitCSVTests : EngineTest
    {
        [Fact]
        public void ExampleLogsEveryLineAndCellOfBothAssetsOnStart()
        {
            var example = new GameObject("LitCSVExample").AddComponent<LitCSVExample>();
            // The trailing newline ends the only row without adding an empty second row, and the
            // quoted "b,c" stays one cell.
            example.file1 = new TextAsset("a,\"b,c\"\n");
            example.file2 = new TextAsset("x\r\ny");
            // Nothing is logged when the component is added, so all the output comes from its
            // start-up in the first frame.
            Assert.Empty(logs);

            Host.Frame();

            Assert.Equal(new[]
            {
                "Log: Line 0 ===========", "Log: a", "Log: b,c",
                "Log: Line 0 ===========", "Log: x", "Log: Line 1 ===========", "Log: y",
            }, logs);
        }

        [Fact]
        public void QuotedCellsHoldCommasQuotesAndLineBreaks()
        {
            var csv = CSVReader.ReadText("1,\"a, b\",\"say \"\"hi\"\"\",\"two\r\nlines\"\r\n2,,end");

            Assert.Equal(2, csv.lineCount);
            var line = csv.GetLine(0);
            Assert.Equal(4, line.cellCount);
            Assert.Equal("a, b", line.GetCell(1));
            Assert.Equal("say \"hi\"", line.GetCell(2));
            Assert.Equal("two\r\nlines", line.GetCell(3));
            // The empty middle cell of the second row reads back as an empty string, and the last
            // row needs no line ending.
            Assert.Equal(new[] { "2", "", "end" }, new[] { csv.GetLine(1).GetCell(0), csv.GetLine(1).GetCell(1), csv.GetLine(1).GetCell(2) });
        }
    }
}
