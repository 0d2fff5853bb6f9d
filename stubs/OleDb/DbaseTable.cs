// Part of the OLE DB replacement (see OleDb.cs): reads one dBASE table (.dbf) into a DataTable.
// Field types C (text, trimmed at the end), N and F (Double; blank is DBNull), L (Boolean) and
// D (DateTime); any other type reads as trimmed text. Deleted records are left out.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Data.OleDb
{
    internal static class DbaseTable
    {
        public static DataTable Read(string folder, string name)
        {
            string fileName = name.EndsWith(".dbf", StringComparison.OrdinalIgnoreCase) ? name : name + ".dbf";
            // Jet finds a table in any case; this file system does not.
            string path = Directory.GetFiles(folder).FirstOrDefault(file => string.Equals(Path.GetFileName(file), fileName, StringComparison.OrdinalIgnoreCase));
            if (path == null)
                throw new OleDbException("The Microsoft Jet database engine could not find the object '" + fileName + "'.");
            byte[] data = File.ReadAllBytes(path);
            int records = BitConverter.ToInt32(data, 4);
            int headerLength = BitConverter.ToInt16(data, 8);
            int recordLength = BitConverter.ToInt16(data, 10);
            Encoding encoding = Encoding.GetEncoding(1252);

            DataTable table = new DataTable(Path.GetFileNameWithoutExtension(path));
            var fields = new Collections.Generic.List<(char type, int offset, int length)>();
            int fieldOffset = 1;
            for (int at = 32; at + 32 <= headerLength && data[at] != 0x0D; at += 32)
            {
                string fieldName = encoding.GetString(data, at, 11).Split('\0')[0].Trim();
                char type = (char)data[at + 11];
                int length = data[at + 16];
                fields.Add((type, fieldOffset, length));
                fieldOffset += length;
                Type columnType = type == 'N' || type == 'F' ? typeof(double) : type == 'L' ? typeof(bool) : type == 'D' ? typeof(DateTime) : typeof(string);
                table.Columns.Add(fieldName, columnType);
            }

            for (int record = 0; record < records; record++)
            {
                int start = headerLength + record * recordLength;
                if (start + recordLength > data.Length)
                    break;
                if (data[start] == '*')
                    continue;
                object[] values = new object[fields.Count];
                for (int i = 0; i < fields.Count; i++)
                {
                    string text = encoding.GetString(data, start + fields[i].offset, fields[i].length);
                    string trimmed = text.Trim();
                    switch (fields[i].type)
                    {
                        case 'C':
                            values[i] = text.TrimEnd(' ', '\0');
                            break;
                        case 'N':
                        case 'F':
                            values[i] = trimmed == "" ? DBNull.Value : (object)double.Parse(trimmed, CultureInfo.InvariantCulture);
                            break;
                        case 'L':
                            values[i] = trimmed == "" || trimmed == "?" ? DBNull.Value : (object)"TtYy".Contains(trimmed);
                            break;
                        case 'D':
                            DateTime date;
                            values[i] = DateTime.TryParseExact(trimmed, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (object)DBNull.Value;
                            break;
                        // A memo field (M) reads as the block number stored in the record, whereas
                        // Jet returns the memo's text.
                        default:
                            values[i] = trimmed;
                            break;
                    }
                }
                table.Rows.Add(values);
            }
            return table;
        }
    }
}
