/*
 * Maps a last-opened template id to a file name through a lookup supplied by the caller. It
 * returns an empty string instead of null when the id is empty or the lookup finds nothing.
 */
using System;

namespace Helpers.Classes
{
    public static class TemplatePathRules
    {
        public static string ResolveLastOpenedTemplateFullPath(string lastOpenedTemplateId, Func<string, string> lookupTemplateFileNameById)
        {
            // The lookup is not called at all for a null or empty id.
            if (string.IsNullOrEmpty(lastOpenedTemplateId))
            {
                return string.Empty;
            }

            string templateFileName = lookupTemplateFileNameById(lastOpenedTemplateId);
            if (string.IsNullOrEmpty(templateFileName))
            {
                return string.Empty;
            }

            return templateFileName;
        }
    }
}
