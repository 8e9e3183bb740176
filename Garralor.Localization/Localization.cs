/*
 * Loads translated strings from XML whose root is "Languages", where each child element is one
 * language and its own children map string keys to text. Localization parses a file or stream into
 * LanguageTable dictionaries keyed by element name, and SetLanguage picks one as CurrentLanguage,
 * which stays null until then.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Xml.Linq;

namespace Garralor.Localization {
    public abstract class ILocalization {

        protected LanguageTable _currentLanguage;
        protected Dictionary<string,LanguageTable> _languageTables;

        public abstract void PopulateLanguageData(string file);
        public abstract void PopulateLanguageData(Stream file);

        public abstract void SetLanguage(string key);

        public abstract LanguageTable CurrentLanguage { get; }

        public abstract IEnumerable<string> LanguageKeys { get; }

        public abstract IEnumerable<LanguageTable> LanguageTables { get; }
    }
    public class Localization : ILocalization {

        public Localization() {
            _languageTables = new Dictionary<string, LanguageTable>();
        }

        /// <summary>
        /// The stream is opened read-only and is closed when the Stream overload disposes its
        /// reader.
        /// </summary>
        public override void PopulateLanguageData(string file) {
            FileStream stream = new FileStream(file,FileMode.Open,FileAccess.Read);
            PopulateLanguageData(stream);
        }

        public override void PopulateLanguageData(Stream file) {
            string InputData;
            // Disposing the reader also closes the caller's stream.
            using (StreamReader reader = new StreamReader(file)) {
                InputData = reader.ReadToEnd();
                reader.Close();
            }
            XDocument XData = XDocument.Parse(InputData);
            XElement XLangs = XData.Element("Languages");
            LanguageTable Lang;
            
            // Each language element needs DisplayName and SchemaVersion attributes, since reading
            // .Value on a missing one throws; Font is optional, and absent or empty gives a null
            // FontFamily.
            foreach (XElement XLang in XLangs.Elements()) {
                string XFont = (string)XLang.Attribute("Font");
                Lang = new LanguageTable(XLang.Name.ToString(),
                    XLang.Attribute("DisplayName").Value,
                    XLang.Attribute("SchemaVersion").Value,
                    !string.IsNullOrEmpty(XFont) ? new FontFamily(XFont) : null);
                // A repeated child name within one language throws from Add.
                foreach (XElement Value in XLang.Elements()) {
                    Lang.Add(Value.Name.ToString(), Value.Value);
                }
                // A language name already loaded, even by an earlier call, throws here, so later
                // calls can add languages but not replace them.
                _languageTables.Add(Lang.key, Lang);
            }
        }

        public override void SetLanguage(string key) {
            // An unknown key throws KeyNotFoundException and leaves the current language
            // unchanged.
            _currentLanguage = _languageTables[key];
        }

        public override LanguageTable CurrentLanguage { get { return _currentLanguage; } }

        public override IEnumerable<string> LanguageKeys { get { return _languageTables.Keys; } }
        public override IEnumerable<LanguageTable> LanguageTables { get { return _languageTables.Values; } }
    }

    public class LanguageTable : Dictionary<string,string> {
        private string _key;
        private string _displayName;
        private string _schemaVersion;
        private FontFamily _FontFamily;
        public LanguageTable(string key,string displayname,string schemaVersion,FontFamily fontFamily) {
            _key = key;
            _displayName = displayname;
            _schemaVersion = schemaVersion;
            _FontFamily = fontFamily;
        }

        public string key { get { return _key; } }
        public string DisplayName { get { return _displayName; } }
        public FontFamily FontFamily { get { return _FontFamily; } }
        public string SchemaVersion { get { return _schemaVersion; } }

    }
    
}
