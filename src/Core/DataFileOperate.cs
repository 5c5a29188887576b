/*
 * Writes CSV data: Add appends one line per call, creating the folder first, and ListToString
 * joins fields with one separator character between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JALRAVIO.Core
{
    /// <summary>
    /// Appends lines to a CSV file.
    /// </summary>
    public class DataFileOperate
    {
        public void Add(string line, string file)
        {
            // The folder must exist before appending, or AppendAllText throws for a missing
            // directory.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.AppendAllText(file, line + Environment.NewLine, Encoding.UTF8);
        }
    }

    public static class Tool
    {
        public static string ListToString(List<string> list, char separator)
        {
            return string.Join(separator.ToString(), list);
        }
    }
}
