/*
 * Holds a document path, a source type and a boolean flag, and ToString renders all three as JSON
 * through Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Com.Zenvelin.DocumentsShow.Models
{
    public class ShowDocumentParamsModel
    {
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string DocumentPath = string.Empty;
        public OpenDocSourceTypes OpenDocSourceType;
        public bool OnlyGetDocumentState;
        public ShowDocumentParamsModel()
        {
        }
    }
}
