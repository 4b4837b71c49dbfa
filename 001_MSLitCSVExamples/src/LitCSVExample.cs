/*
 * At scene start, parses two assigned CSV text assets in turn and logs each cell to the Unity
 * console, with a header before each line.
 */
using UnityEngine;

namespace MS.LitCSV.Examples
{
    public class LitCSVExample : MonoBehaviour
    {
        public TextAsset file1;
        public TextAsset file2;
        
        private void Start()
        {
            TestRead(file1);
            TestRead(file2);
        }

        private void TestRead(TextAsset file)
        {
            var csv = CSVReader.ReadText(file.text);
            // Lines and cells are visited by zero-based index up to the parsed counts.
            for (var l = 0; l < csv.lineCount; l++)
            {
                Debug.LogFormat("Line {0} ===========", l);
                var line = csv.GetLine(l);
                for (var c = 0; c < line.cellCount; c++)
                {
                    Debug.Log(line.GetCell(c));
                }
            }
        }
    }
}
