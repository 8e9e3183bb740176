using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Xml.Linq;

namespace Garralor.Localization {
    public abstract class ILocalization {

        protected LanguageTable _cl;
        protected Dictionary<string,LanguageTable> _lt;

        public abstract void PopulateLanguageData(string file);
        public abstract void PopulateLanguageData(Stream file);

        public abstract void SetLanguage(string key);

        public abstract LanguageTable CurrentLanguage { get; }

        public abstract IEnumerable<string> LanguageKeys { get; }

        public abstract IEnumerable<LanguageTable> LanguageTables { get; }
    }
    public class Localization : ILocalization {

        public Localization() {
            _lt = new Dictionary<string, LanguageTable>();
        }

        public override void PopulateLanguageData(string file) {
            FileStream stream = new FileStream(file,FileMode.Open,FileAccess.Read);
            PopulateLanguageData(stream);
        }

        public override void PopulateLanguageData(Stream file) {
            string InputData;
            using (StreamReader reader = new StreamReader(file)) {
                InputData = reader.ReadToEnd();
                reader.Close();
            }
            XDocument XData = XDocument.Parse(InputData);
            XElement XLangs = XData.Element("Languages");
            LanguageTable Lang;
            
            foreach (XElement XLang in XLangs.Elements()) {
                string XFont = (string)XLang.Attribute("Font");
                Lang = new LanguageTable(XLang.Name.ToString(),
                    XLang.Attribute("DisplayName").Value,
                    XLang.Attribute("SchemaVersion").Value,
                    !string.IsNullOrEmpty(XFont) ? new FontFamily(XFont) : null);
                foreach (XElement Value in XLang.Elements()) {
                    Lang.Add(Value.Name.ToString(), Value.Value);
                }
                _lt.Add(Lang.key, Lang);
            }
        }

        public override void SetLanguage(string key) {
            _cl = _lt[key];
        }

        public override LanguageTable CurrentLanguage { get { return _cl; } }

        public override IEnumerable<string> LanguageKeys { get { return _lt.Keys; } }
        public override IEnumerable<LanguageTable> LanguageTables { get { return _lt.Values; } }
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
