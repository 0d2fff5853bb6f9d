using WordUtility;

namespace Submittal_Document.App_Code
{
    /// <summary>
    /// The settings file of SubmittalDoc, read through IniFile; "" for a missing key or file.
    /// </summary>
    public class Ini
    {
        private readonly IniFile file;

        public Ini(string path)
        {
            file = new IniFile(path, ";");
        }

        public string GetValue(string key, string section)
        {
            return file.GetValue(section, key);
        }
    }
}
