/*
 * Converts a translation spreadsheet into per-language string files. Main reads an .xlsx path from
 * the console and loads every sheet into its own DataTable, keeping only the ID column and the
 * known language columns. Then, for each language in a fixed list, it gathers key/text pairs
 * across all sheets and writes them as a section of one shared INI file, a .resx file named by
 * culture and an XML file. The static lists filled at the start of Main decide both which columns
 * are kept and how each language is named in the outputs, so they must be built before any sheet
 * is read. A ConvDebug.ini file in the working directory turns on console tracing and extra
 * per-sheet dump files.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;

namespace ConsoleApp1
{
    partial class Program
    {
        /// <summary>
        /// Holds one DataTable per sheet, added in sheet order by xlsxToDT3 and scanned by
        /// ParseDataByLang once all sheets are loaded.
        /// </summary>
        static DataSet dataSet1 = new DataSet();
        static DataTable dt1 = new DataTable();
        /// <summary>
        /// Column headers accepted as languages; the order must match langMaplist, since Main reads
        /// both lists with the same index.
        /// </summary>
        static List<string> langStrlist = new List<string>();   // Store Lang strings
        /// <summary>
        /// Headers accepted as the key column; CheckLang tests these before the language names.
        /// </summary>
        static List<string> IDStrlist = new List<string>();   // Store ID strings
        /// <summary>
        /// Each entry holds [0] header name, [1] INI section name, [2] a hex code not read anywhere
        /// here, [3] culture name used in the .resx file name and [4] XML file name.
        /// </summary>
        static List<string[]> langMaplist = new List<string[]>();   // Store Lang map
        /// <summary>
        /// Set by InitializeWorkbook; xlsxToDT3 reads from it, so the workbook must be loaded
        /// first.
        /// </summary>
        private static XSSFWorkbook workbook;
        static string excelPath;
        static string excelName;
        /// <summary>
        /// Set only when ConvDebug.ini exists; enables console traces and the per-sheet dump files.
        /// </summary>
        static bool g_bDebug = false;

        static void Main(string[] args)
        {
            // These 37 names must equal the header texts exactly, because CheckLang compares them
            // with ==, so case and spaces matter.
            langStrlist.Add("Edited English");
            langStrlist.Add("Traditional Chinese");
            langStrlist.Add("Simplified Chinese");
            langStrlist.Add("Arabic");
            langStrlist.Add("Bulgarian");
            langStrlist.Add("Croatian");
            langStrlist.Add("Czech");
            langStrlist.Add("Danish");
            langStrlist.Add("Dutch");
            langStrlist.Add("Estonian");
            langStrlist.Add("Finnish");
            langStrlist.Add("French");
            langStrlist.Add("German");
            langStrlist.Add("Greek");
            langStrlist.Add("Hebrew");
            langStrlist.Add("Hungarian");
            langStrlist.Add("Indonesian");
            langStrlist.Add("Italian");
            langStrlist.Add("Japanese");
            langStrlist.Add("Korean");
            langStrlist.Add("Latvian");
            langStrlist.Add("Lithuanian");
            langStrlist.Add("Norwegian");
            langStrlist.Add("Polish");
            langStrlist.Add("Portuguese Brazilian");
            langStrlist.Add("Portuguese Europe");
            langStrlist.Add("Romanian");
            langStrlist.Add("Russian");
            langStrlist.Add("Serbian");
            langStrlist.Add("Slovak");
            langStrlist.Add("Slovenian");
            langStrlist.Add("Spanish");
            langStrlist.Add("Swedish");
            langStrlist.Add("Thai");
            langStrlist.Add("Turkish");
            langStrlist.Add("Ukrainian");
            langStrlist.Add("Vietnamese");

            // Entry i here describes langStrlist[i]. Adding a language needs a matching entry in
            // both lists at the same position, or the wrong output names are used or the index
            // runs past the end.
            langMaplist.Add(new string[] { "Edited English", "English", "409", "en-US", "English" });
            langMaplist.Add(new string[] { "Traditional Chinese", "CHT", "404", "zh-TW", "Taiwan" });
            langMaplist.Add(new string[] { "Simplified Chinese" , "CHS", "804", "zh-CN", "China" });
            langMaplist.Add(new string[] { "Arabic", "Arabic", "401", "ar-SA", "Saudi Arabia" });
            langMaplist.Add(new string[] { "Bulgarian", "Bulgarian", "402", "bg-BG", "Bulgaria" });
            langMaplist.Add(new string[] { "Croatian", "Croatian", "41A", "hr-HR", "Croatia" });
            langMaplist.Add(new string[] { "Czech", "Czech", "405", "cs-CZ", "Czech Republic" });
            langMaplist.Add(new string[] { "Danish", "Danish", "406", "da-DK", "Denmark" });
            langMaplist.Add(new string[] { "Dutch", "Dutch", "413", "nl-NL", "Netherlands" });
            langMaplist.Add(new string[] { "Estonian" , "Estonian", "425", "et-EE", "Estonia" });
            langMaplist.Add(new string[] { "Finnish", "Finnish", "40B", "fi-FI", "Finland" });
            langMaplist.Add(new string[] { "French", "French", "40C", "fr-FR", "France" });
            langMaplist.Add(new string[] { "German", "German", "407", "de-DE", "Germany" });
            langMaplist.Add(new string[] { "Greek", "Greek", "408", "el-GR", "Greece" });
            langMaplist.Add(new string[] { "Hebrew", "Hebrew", "40D", "he-IL", "Israel" });
            langMaplist.Add(new string[] { "Hungarian", "Hungarian", "40E", "hu-HU", "Hungary" });
            langMaplist.Add(new string[] { "Indonesian", "Indonesian", "421", "id-ID", "Indonesia" });
            langMaplist.Add(new string[] { "Italian", "Italian", "410", "it-IT", "Italy" });
            langMaplist.Add(new string[] { "Japanese", "Japanese", "411", "ja-JP", "Japan" });
            langMaplist.Add(new string[] { "Korean", "Korean", "412", "ko-KR", "Korea" });
            langMaplist.Add(new string[] { "Latvian", "Latvian", "426", "lv-LV", "Latvia" });
            langMaplist.Add(new string[] { "Lithuanian", "Lithuanian", "427", "lt-LT", "Lithuania" });
            langMaplist.Add(new string[] { "Norwegian", "Norwegian", "414", "nb-NO", "Norway" });
            langMaplist.Add(new string[] { "Polish", "Polish", "415", "pl-PL", "Poland" });
            langMaplist.Add(new string[] { "Portuguese Brazilian", "Portuguese Brazilian", "416", "pt-BR", "Brazil" });
            langMaplist.Add(new string[] { "Portuguese Europe", "Portuguese Europe", "816", "pt-PT", "Portugal" });
            langMaplist.Add(new string[] { "Romanian", "Romanian", "418", "ro-RO", "Romania" });
            langMaplist.Add(new string[] { "Russian", "Russian", "419", "ru-RU", "Russia" });
            langMaplist.Add(new string[] { "Serbian", "Serbian", "241A", "sr-Latn-RS", "Serbia and Montenegro" });
            langMaplist.Add(new string[] { "Slovak", "Slovak", "41B", "sk-SK", "Slovakia" });
            langMaplist.Add(new string[] { "Slovenian", "Slovenian", "424", "sl-SI", "Slovenia" });
            langMaplist.Add(new string[] { "Spanish", "Spanish", "C0A", "es-ES", "Spain" });
            langMaplist.Add(new string[] { "Swedish", "Swedish", "41D", "sv-SE", "Sweden" });
            langMaplist.Add(new string[] { "Thai", "Thai", "41E", "th-TH", "Thailand" });
            langMaplist.Add(new string[] { "Turkish", "Turkish", "41F", "tr-TR", "Turkey" });
            langMaplist.Add(new string[] { "Ukrainian", "Ukrainian", "422", "uk-UA", "Ukraine" });
            langMaplist.Add(new string[] { "Vietnamese", "Vietnamese", "42A", "vi-VN", "Vietnam" });

            // Only a header reading exactly "ID" is kept as the key column.
            IDStrlist.Add("ID");

            if (File.Exists("ConvDebug.ini"))
            {
                g_bDebug = true;
            }

            Console.WriteLine("Please input the excel file path. \nPress enter would use the default one (convert.xlsx)");
            excelPath = Console.ReadLine();
            if (g_bDebug) Console.WriteLine("Path name get [" + excelPath + "]");
            // Trims whitespace, then quotes, then whitespace again, so a pasted path such as "C:\a
            // b.xlsx" with spaces around the quotes becomes C:\a b.xlsx.
            excelPath = excelPath.Trim();
            excelPath = excelPath.Trim('\"');
            excelPath = excelPath.Trim();
            if (excelPath == "")
            {
                // Empty input falls back to convert.xlsx, relative to the working directory.
                excelPath = "convert.xlsx";
            }
            if (g_bDebug) Console.WriteLine("Path name final [" + excelPath + "]");
            if (!File.Exists(excelPath))
            {
                Console.WriteLine(excelPath + " - file not exist ! \nPress Enter to exit !");
                Console.ReadLine();
                return;
            }
            excelName = Path.GetFileNameWithoutExtension(excelPath);

            InitializeWorkbook(excelPath);

            // Sheets load in index order, so dataSet1 table i comes from sheet i.
            int I = 0;
            while (I < workbook.NumberOfSheets)
            {
                xlsxToDT3(I);
                I++;
                Console.WriteLine("");
            }

            Console.WriteLine("Get all sheet data. \n");

            // Clear previous Lang.ini
            string strLangIni = ".\\_" + excelName + "_Lang.ini";
            // SaveIniByLang appends, so an INI left by an earlier run on the same input name is
            // removed first; otherwise its sections would appear twice.
            if (File.Exists(strLangIni))
            {
                File.Delete(strLangIni);
                if (g_bDebug) Console.WriteLine("!!! Delete file [{0}]", strLangIni);
            }

            // Languages are processed in list order, which is also the order of the sections in
            // the INI file.
            int nGetlangCount = langStrlist.Count;
            for (int i = 0; i < nGetlangCount; i++)
            {
                ParseDataByLang(langStrlist[i], langMaplist[i][1], langMaplist[i][3], langMaplist[i][4]);   // langstr, iniName, ResxName, HITXMLName
            }

            Console.WriteLine("");
            Console.WriteLine("Press Enter to exit !");
            Console.ReadLine();
        }
        static void InitializeWorkbook(string path)
        {
            // FileShare.ReadWrite lets the file be read while another program holds it open for
            // writing; the whole workbook is built in memory before the stream closes.
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = new XSSFWorkbook(file);
            }
        }
        /// <summary>
        /// Reads one sheet into a DataTable of dataSet1. The first row holds the headers; only
        /// the columns that CheckLang accepts are kept, each header once.
        /// </summary>
        static void xlsxToDT3(int sheetIndex)
        {
            ISheet sheet = workbook.GetSheetAt(sheetIndex);
            DataTable table = new DataTable(sheet.SheetName);
            DataFormatter formatter = new DataFormatter();
            List<int> colIndexlist = new List<int>();   // Store kept column indexes
            if (g_bDebug) Console.WriteLine("Handle sheet [{0}] [{1}]", sheetIndex, sheet.SheetName);

            // The header is the first row that exists in the sheet, not necessarily the sheet's
            // first row.
            IRow headerRow = sheet.GetRow(sheet.FirstRowNum);
            if (headerRow != null)
            {
                // Cells yields only cells that exist, so blank header positions are skipped; a
                // header repeated later is ignored along with its column.
                foreach (ICell cell in headerRow.Cells)
                {
                    string header = formatter.FormatCellValue(cell);
                    if (CheckLang(header) && !table.Columns.Contains(header))
                    {
                        table.Columns.Add(header, typeof(string));
                        // colIndexlist[J] records the sheet column that feeds table column J,
                        // keeping the two in step.
                        colIndexlist.Add(cell.ColumnIndex);
                    }
                }
                // Missing rows are skipped, but an existing row whose kept cells are all blank
                // still becomes a table row with empty values.
                for (int I = sheet.FirstRowNum + 1; I <= sheet.LastRowNum; I++)
                {
                    IRow row = sheet.GetRow(I);
                    if (row == null)
                    {
                        continue;
                    }
                    DataRow dataRow = table.NewRow();
                    for (int J = 0; J < colIndexlist.Count; J++)
                    {
                        ICell cell = row.GetCell(colIndexlist[J]);
                        // A missing cell leaves the field as DBNull, whose ToString later yields
                        // an empty string.
                        if (cell != null)
                        {
                            dataRow[J] = formatter.FormatCellValue(cell);
                        }
                    }
                    table.Rows.Add(dataRow);
                }
            }
            // The table is added even when no header row exists, as a table with no columns, so
            // table i still matches sheet i.
            dataSet1.Tables.Add(table);

            // These debug dumps write fixed file names anew for each sheet, so after the run they
            // show only the last sheet read.
            if (g_bDebug)
            {
                DisplayData(table);
                SaveIniData(table);
                SaveResxData(table);
            }
        }
        /// <summary>
        /// Returns true for an exact, case-sensitive match with "ID" or one of the language names;
        /// any other header, including one with extra spaces, drops its column.
        /// </summary>
        static bool CheckLang(string LangStr)
        {
            int nCount = IDStrlist.Count;
            for (int i = 0; i < nCount; i++)
            {
                if (LangStr == IDStrlist[i])
                {
                    return true;
                }
            }
            nCount = langStrlist.Count;
            for (int i = 0; i < nCount; i++)
            {
                if (LangStr == langStrlist[i])
                {
                    return true;
                }
            }
            return false;
        }
        static void DisplayData(DataTable table)
        {
            // Writes every column/value pair of each row to the console and to ConvertRaw.txt in
            // UTF-16, replacing the file on each call, with a blank line between rows in the file.
            StreamWriter writer = new StreamWriter("ConvertRaw.txt", false, System.Text.Encoding.Unicode);
            foreach (DataRow row in table.Rows)
            {
                foreach (DataColumn col in table.Columns)
                {
                    Console.WriteLine("{0} = {1}", col.ColumnName, row[col]);
                    writer.WriteLine("{0} = {1}", col.ColumnName, row[col]);
                }
                Console.WriteLine("-------------------------------------------");
                writer.WriteLine("");
            }
            writer.Close();
            Console.WriteLine("ConvertRaw done !");
        }
        /// <summary>
        /// Collects [key, text] pairs from the column named langstr in every sheet, in sheet and
        /// row order, then writes the three outputs. The key is row[0], the first kept column,
        /// which holds the ID only when the "ID" header comes before every language header in the
        /// sheet. A sheet without this column adds nothing.
        /// </summary>
        static void ParseDataByLang(string langstr, string iniName, string ResxName, string HITXMLName)
        {
            int I;
            List<string[]> langList = new List<string[]>();
            int nCount = dataSet1.Tables.Count;
            int numEmptystr = 0;

            if (g_bDebug) Console.WriteLine("ParseLangData nTableCount [{0}], Lang [{1}]", nCount, langstr);
            for (I = 0; I < nCount; I++)
            {
                if (g_bDebug) Console.WriteLine("  Handle datatable [{0}]", I);
                DataTable table = dataSet1.Tables[I];
                foreach (DataColumn col in table.Columns)
                {
                    if (g_bDebug) Console.WriteLine("  col.ColumnName [{0}]", col.ColumnName);
                    // Only the first matching column in a table is read; the break below stops the
                    // column scan.
                    if (col.ColumnName == langstr)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            if (g_bDebug) Console.WriteLine("  row[col].ToString() [{0}]", row[col].ToString());
                            langList.Add(new string[] { row[0].ToString(), row[col].ToString() });
                            // DBNull values read as "" here, so missing cells count as empty.
                            if (row[col].ToString() == "")
                            {
                                numEmptystr++;
                            }
                        }
                        break;
                    }
                }
            }
            int numAllstr = langList.Count;
            if (g_bDebug)
            {
                for (I = 0; I < numAllstr; I++)
                {
                    Console.WriteLine("      {0} = {1}", langList[I][0], langList[I][1]);
                }
            }
            // No sheet has a column for this language, so nothing is written for it.
            if (numAllstr <= 0)
            {
                if (g_bDebug) Console.WriteLine("  No strings!");
                return;
            }
            if (numEmptystr > 0)
            {
                // For example, 12 pairs that are all empty mean the language is skipped, while 3
                // empty of 12 are still written, with blank values for those keys.
                if (numEmptystr == numAllstr)
                {
                    if (g_bDebug) Console.WriteLine("  All empty strings!");
                    return;
                }
                else
                {
                    if (g_bDebug) Console.WriteLine(" [{0}] - Get [{1}] empty strings!", langstr, numEmptystr);
                }
            }
            // Save data
            SaveIniByLang(langList, iniName);
            // All three writers get the same list, so keys and their order match across the INI,
            // .resx and XML outputs.
            SaveResxByLang(langList, ResxName);
            SaveHITXMLByLang(langList, HITXMLName);
            Console.WriteLine("Generate Lang Data [{0}][{1}]",  iniName, ResxName);
            return;
        }
        static void SaveIniByLang(List<string[]> langList, string iniName)
        {
            // Appends a "[iniName]" section of "key = text" lines and a closing blank line to
            // _<excelName>_Lang.ini in UTF-16. Main deletes the file before the first call, so one
            // run's sections accumulate in one file.
            StreamWriter writer = new StreamWriter(".\\_" + excelName + "_Lang.ini", true, System.Text.Encoding.Unicode);
            writer.WriteLine("[{0}]", iniName);
            int sCount = langList.Count;
            for (int I = 0; I < sCount; I++)
            {
                writer.WriteLine("{0} = {1}", langList[I][0], langList[I][1]);
            }
            writer.WriteLine("");
            writer.Close();
            if (g_bDebug) Console.WriteLine("  SaveIniByLang done !");
        }
        static void SaveResxByLang(List<string[]> langList, string ResxName)
        {
            // Output goes to _<excelName>_Resx\Strings.<culture>.resx; for example, German gives
            // Strings.de-DE.resx.
            string folderName = ".\\_" + excelName + "_Resx";
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(folderName);
            // The resource file is generated when the using block disposes the writer, after every
            // pair has been added.
            using (System.Resources.ResXResourceWriter resx = new System.Resources.ResXResourceWriter(folderName + "\\Strings." + ResxName + ".resx"))
            {
                int sCount = langList.Count;
                for (int I = 0; I < sCount; I++)
                {
                    resx.AddResource(langList[I][0], langList[I][1]);
                }
            }
            if (g_bDebug) Console.WriteLine("  SaveResxByLang done !");
        }
        static void SaveHITXMLByLang(List<string[]> langList, string HITXMLName)
        {
            string folderName = ".\\_" + excelName + "_HITXML";
            Directory.CreateDirectory(folderName);
            string fileName = folderName + "\\" + HITXMLName + ".xml";
            // File.Open with FileMode.CreateNew below fails when the file exists, so an earlier
            // output is deleted first.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
                if (g_bDebug) Console.WriteLine("!!! Delete file [{0}]", fileName);
            }

            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // Set XmlWriterSettings to do line breaks and indentation.
            xmlWriterSettings.Indent = true;
            // Produces UTF-8, indented XML with one <language> root holding an element <string
            // index="key" message="text"/> for each pair.
            xmlWriterSettings.Encoding = System.Text.Encoding.GetEncoding("UTF-8");

            // Create File to hold XML data.              
            using (Stream s = File.Open(fileName, System.IO.FileMode.CreateNew))
            {
                // Create new XmlWriter.
                XmlWriter w = XmlWriter.Create(s, xmlWriterSettings);
                // Write the top level element.
                w.WriteStartElement("language");
                int sCount = langList.Count;
                for (int I = 0; I < sCount; I++)
                {
                    w.WriteStartElement("string");
                    w.WriteAttributeString("index", langList[I][0]);
                    w.WriteAttributeString("message", langList[I][1]);
                    w.WriteEndElement();
                }
                // Close top element.
                w.WriteEndElement();
                // Flush pushes the XmlWriter's buffered output into the stream before the stream
                // closes; without it the file could end up incomplete.
                w.Flush();
                s.Close();
            }
            if (g_bDebug) Console.WriteLine("  SaveHITXMLByLang done !");
        }

        static void SaveIniData(DataTable table)
        {
            // Debug dump to ConvertLang.ini in UTF-16, with one "[column]" section per kept column
            // and "key = value" lines keyed by row[0]. The key column therefore gets its own
            // section that maps each key to itself.
            StreamWriter writer = new StreamWriter("ConvertLang.ini", false, System.Text.Encoding.Unicode);
            foreach (DataColumn col in table.Columns)
            {
                writer.WriteLine("[{0}]", col.ColumnName);
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteLine("{0} = {1}", row[0], row[col]);
                }
                writer.WriteLine("");
            }
            writer.Close();
            Console.WriteLine("ConvertLang done !");
        }
        static void SaveResxData(DataTable table)
        {
            // Debug dump to ConvertResX.ini listing, under each column's section, resx-style
            // <data> blocks whose name is row[0] and whose value is that column's text.
            StreamWriter writer = new StreamWriter("ConvertResX.ini", false, System.Text.Encoding.Unicode);
            foreach (DataColumn col in table.Columns)
            {
                writer.WriteLine("[{0}]", col.ColumnName);
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteLine("   <data name=\"{0}\" xml:space=\"preserve\">", row[0]);
                    writer.WriteLine("      <value>{0}</value>", row[col]);
                    writer.WriteLine("   </data>");
                }
                writer.WriteLine("");
            }
            writer.Close();
            Console.WriteLine("ConvertResx done !");
        }
    }
}
