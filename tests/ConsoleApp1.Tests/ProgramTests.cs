/*
 * These xUnit tests check how ConsoleApp1.exe turns Excel workbooks into language files. Each test
 * builds workbooks with NPOI in its own temp folder. It runs the built executable under mono in
 * that folder, answering its prompts through standard input, and then checks the files it writes.
 * Run, NewFolder and MakeWorkbook are the helpers the three tests share.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml;
using Xunit;

namespace ConsoleApp1.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The expected outputs show how these columns map: Edited English becomes [English] and
        /// Traditional Chinese becomes [CHT]. A language column with only empty cells, like German
        /// in the first test, produces no section or file.
        /// </summary>
        static readonly object[] Header = { "ID", "Notes", "Edited English", "French", "Traditional Chinese", "German" };

        // Starts ConsoleApp1.exe under mono in the given folder and types the given answers.
        static string Run(string folder, string input)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsoleApp1.exe");
            // The path is quoted so that a base directory containing spaces still reaches mono as
            // one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.WorkingDirectory = folder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Redirecting the standard streams in .NET requires UseShellExecute to be false.
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                // Closing stdin ends the input, so any read past the supplied answers sees end of
                // stream instead of waiting.
                process.StandardInput.Close();
                // Output is read fully before WaitForExit, so a full pipe buffer cannot stall the
                // child while the test waits on it.
                string output = process.StandardOutput.ReadToEnd();
                // The timeout is 60000 ms (one minute), and the exit code must be 0 even when the
                // program refuses the input.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a fresh folder
            // and tests never see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "ConsoleApp1Tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Each sheet is a list of rows; a string or number makes a cell, null leaves none.
        static void MakeWorkbook(string path, params object[][][] sheets)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            for (int s = 0; s < sheets.Length; s++)
            {
                ISheet sheet = workbook.CreateSheet("Sheet" + (s + 1));
                for (int r = 0; r < sheets[s].Length; r++)
                {
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < sheets[s][r].Length; c++)
                    {
                        object value = sheets[s][r][c];
                        // Strings become text cells and any other non-null value becomes a numeric
                        // cell. So 1001 is stored as the double 1001.0, yet the output expects
                        // "1001".
                        if (value is string)
                            row.CreateCell(c).SetCellValue((string)value);
                        else if (value != null)
                            row.CreateCell(c).SetCellValue(Convert.ToDouble(value));
                    }
                }
            }
            using (FileStream file = File.Create(path))
            {
                workbook.Write(file);
            }
        }

        [Fact]
        public void ConvertsEveryLanguageOfAllSheets()
        {
            string folder = NewFolder();
            // Sheet 2 has French twice and no Chinese column, so 1001 appears only under English
            // and French. The first French column wins ("Fichier", not "second"). The third sheet
            // has no rows.
            MakeWorkbook(Path.Combine(folder, "convert.xlsx"),
                new[] {
                    Header,
                    new object[] { "IDS_OK", "note", "OK", "D'accord", "確定", "" },
                    new object[] { "IDS_QUOTE", "note", "Say \"hi\" & bye", null, "說", null },
                },
                new[] {
                    new object[] { "ID", "French", "Edited English", "French" },
                    new object[] { 1001, "Fichier", "File", "second" },
                },
                new object[0][]);

            // The second pass must produce identical text, which shows the output file is
            // rewritten, not appended to.
            for (int run = 0; run < 2; run++)
            {
                Run(folder, "\n\n");
                // A null French cell still yields "IDS_QUOTE = " with an empty value. The file is
                // read as UTF-16, and CRLF is turned into LF before comparing.
                Assert.Equal(
                    "[English]\nIDS_OK = OK\nIDS_QUOTE = Say \"hi\" & bye\n1001 = File\n\n" +
                    "[CHT]\nIDS_OK = 確定\nIDS_QUOTE = 說\n\n" +
                    "[French]\nIDS_OK = D'accord\nIDS_QUOTE = \n1001 = Fichier\n\n",
                    File.ReadAllText(Path.Combine(folder, "_convert_Lang.ini"), Encoding.Unicode).Replace("\r\n", "\n"));
            }

            Dictionary<string, string> resx = new Dictionary<string, string>();
            using (ResXResourceReader reader = new ResXResourceReader(Path.Combine(folder, "_convert_Resx", "Strings.fr-FR.resx")))
            {
                foreach (DictionaryEntry entry in reader)
                    resx.Add((string)entry.Key, (string)entry.Value);
            }
            // Keys are read back as strings, and the missing French value becomes "".
            Assert.Equal(new Dictionary<string, string> { { "IDS_OK", "D'accord" }, { "IDS_QUOTE", "" }, { "1001", "Fichier" } }, resx);

            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(folder, "_convert_HITXML", "English.xml"));
            XmlNodeList strings = xml.SelectNodes("/language/string");
            // Two rows come from sheet 1 and one from sheet 2, so item [1] is IDS_QUOTE. Its
            // quotes and ampersand must survive XML attribute escaping.
            Assert.Equal(3, strings.Count);
            Assert.Equal("IDS_QUOTE", strings[1].Attributes["index"].Value);
            Assert.Equal("Say \"hi\" & bye", strings[1].Attributes["message"].Value);

            Assert.True(File.Exists(Path.Combine(folder, "_convert_HITXML", "Taiwan.xml")));
            Assert.False(File.Exists(Path.Combine(folder, "_convert_HITXML", "Germany.xml")));
            Assert.False(File.Exists(Path.Combine(folder, "_convert_Resx", "Strings.de-DE.resx")));
        }

        [Fact]
        public void TakesAQuotedPathAndRefusesAMissingOne()
        {
            string folder = NewFolder();
            MakeWorkbook(Path.Combine(folder, "my book.xlsx"),
                new[] { Header, new object[] { "IDS_OK", null, "OK" } });

            // The name "_my book_Lang.ini" shows that surrounding spaces and quotes are removed,
            // along with the spaces just inside the quotes.
            Run(folder, "  \" my book.xlsx \"  \n\n");
            Assert.Equal("[English]\nIDS_OK = OK\n\n",
                File.ReadAllText(Path.Combine(folder, "_my book_Lang.ini"), Encoding.Unicode).Replace("\r\n", "\n"));

            string empty = NewFolder();
            Assert.Contains("missing.xlsx - file not exist !", Run(empty, "missing.xlsx\n\n"));
            // A refused path leaves the folder empty, so no output files are created.
            Assert.Empty(Directory.GetFileSystemEntries(empty));
        }

        [Fact]
        public void DebugModeDumpsTheSheets()
        {
            string folder = NewFolder();
            // The empty ConvDebug.ini switches on the dumps checked below, which come in addition
            // to the normal output.
            File.WriteAllText(Path.Combine(folder, "ConvDebug.ini"), "");
            MakeWorkbook(Path.Combine(folder, "convert.xlsx"),
                new[] { Header, new object[] { "IDS_OK", null, "OK" } });

            Run(folder, "\n\n");
            Assert.True(File.Exists(Path.Combine(folder, "ConvertRaw.txt")));
            // The dump keeps the raw header name "Edited English" rather than the [English]
            // section name.
            Assert.Contains("[Edited English]", File.ReadAllText(Path.Combine(folder, "ConvertLang.ini")));
            Assert.Contains("<value>OK</value>", File.ReadAllText(Path.Combine(folder, "ConvertResX.ini")));
            Assert.True(File.Exists(Path.Combine(folder, "_convert_Lang.ini")));
        }
    }
}
