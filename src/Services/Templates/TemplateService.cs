/*
 * Stores templates as an index list in Templates.xml plus one body file per template, named
 * "<Id>.xml" in a Templates subfolder of the add-in folder. The index is cached in _descriptions.
 * GetTemplates always reloads it, while Save and HasTemplates load it only when the cache is
 * empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Act.Outlook.API.Services.Templates
{
    public class TemplateService : ITemplateService
    {
        private List<TemplateDescription> _descriptions;
        private const string Filename = "Templates.xml";

        public TemplateService()
        {
            _descriptions = new List<TemplateDescription>();
        }

        public List<TemplateDescription> GetTemplates()
        {
            Load();
            var result = new List<TemplateDescription>();
            // Callers get clones, so editing a returned description does not change the cached
            // list.
            foreach (var templateDescription in _descriptions)
            {
                result.Add((TemplateDescription)templateDescription.Clone());
            }
            return result;
        }

        public string GetTemplateBody(string templateId)
        {
            // Looks only in the cached list without loading it. Until GetTemplates, Save or
            // HasTemplates has loaded the list, every id returns an empty string, as an unknown id
            // also does.
            var d = _descriptions.FirstOrDefault(p => p.Id == templateId);
            if (d == null) return string.Empty;
            return File.ReadAllText(Path.Combine(TemplatePath, d.Id + ".xml"));
        }

        public void Save(TemplateDescription description, string body)
        {
            Ensure();
            var item = _descriptions.FirstOrDefault(d => d.Id == description.Id);
            if (item != null)
            {
                item.Name        = description.Name;
                item.Description = description.Description;
            }
            else
            {
                // The caller's own instance is stored, so later changes to it show in the cache.
                _descriptions.Add(description);
            }

            XmlSerializerUtil.Serialize(FilePath, _descriptions);
            File.WriteAllText(Path.Combine(TemplatePath, description.Id + ".xml"), body);
        }

        public bool HasTemplates()
        {
            Ensure();
            return _descriptions.Count > 0;
        }
        private void Ensure()
        {
            // An empty cache counts as not loaded, so with no templates on disk each call reads
            // the file again.
            if (_descriptions.Count == 0)
            {
                Load();
            }
        }

        private void Load()
        {
            _descriptions = XmlSerializerUtil.Deserialize<List<TemplateDescription>>(FilePath) ??
                            new List<TemplateDescription>();
        }

        private string FilePath => Path.Combine(PathProvider.RootFolder(), Filename);

        private string TemplatePath
        {
            get
            {
                var path = Path.Combine(PathProvider.RootFolder(), "Templates");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }
    }
}
