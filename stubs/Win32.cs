// Stand-in for the two kernel32 private-profile (INI file) calls, which Mono on Linux does not have.
// The INI work is handed to the ini-parser-netstandard package.
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace NMideroHwAccCtrl
{
    //====================================================
    public static class Win32
    {
        private static readonly FileIniDataParser Parser = new FileIniDataParser();

        //-------------------------------------------------------------------------
        public static bool WritePrivateProfileString(string Section, string Key, string Value, string FilePath)
        {
            IniData data = File.Exists(FilePath) ? Parser.ReadFile(FilePath) : new IniData();
            data.Sections.AddSection(Section);
            // Unlike kernel32, where a null Key deletes the whole section and a null Value deletes
            // the key, this stub deletes nothing.
            data[Section][Key] = Value;
            Parser.WriteFile(FilePath, data);
            return true;
        }

        //-------------------------------------------------------------------------
        public static int GetPrivateProfileString(string Section, string Key, string Default,
            StringBuilder ReturnedString, int Size, string FilePath)
        {
            string value = null;
            if (File.Exists(FilePath))
                value = Parser.ReadFile(FilePath)[Section]?[Key];
            value = value ?? Default;
            if (value.Length > Size - 1)
                value = value.Substring(0, Size - 1);

            ReturnedString.Clear().Append(value);
            return value.Length;
        }
    }
}
