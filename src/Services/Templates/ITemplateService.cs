/*
 * Lists, reads and saves e-mail templates.
 */
using System.Collections.Generic;

namespace Act.Outlook.API.Services.Templates
{
    public interface ITemplateService
    {
        List<TemplateDescription> GetTemplates();
        string GetTemplateBody(string templateId);
        void Save(TemplateDescription description, string body);
        bool HasTemplates();
    }
}
