// Stand-in for Google.Cloud.Translate.V3 (outside library, not served): the translation request and
// response and the client that sends them. The cloud service is outside and no credentials for it are
// set up here, so creating a client fails the way the library's does without credentials.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Api.Gax.ResourceNames;

namespace Google.Cloud.Translate.V3
{
    public class TranslateTextRequest
    {
        public IList<string> Contents { get; } = new List<string>();

        public string SourceLanguageCode { get; set; }

        public string TargetLanguageCode { get; set; }

        public string Model { get; set; }

        public LocationName ParentAsLocationName { get; set; }
    }

    public class Translation
    {
        public string TranslatedText { get; set; }
    }

    public class TranslateTextResponse
    {
        public IList<Translation> Translations { get; } = new List<Translation>();
    }

    public abstract class TranslationServiceClient
    {
        public static Task<TranslationServiceClient> CreateAsync()
        {
            return Task.FromException<TranslationServiceClient>(new InvalidOperationException("No Google Cloud credentials are set up, so the translation service cannot be used."));
        }

        public abstract Task<TranslateTextResponse> TranslateTextAsync(TranslateTextRequest request);
    }
}
