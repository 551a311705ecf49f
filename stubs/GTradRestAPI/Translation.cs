// Stand-in for GTradRestAPI (outside library, not served): the result of a translation call, which the
// program's declaration of the client interface names.
namespace GTradRestAPI
{
    public class Translation
    {
        public string TranslatedText { get; set; }
    }
}
