/*
 * Translates English text into a requested language through the Google Cloud Translation v3
 * client, sharing one lazily created client across all calls on the static instance.
 */
using Google.Cloud.Translate.V3;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SimHubWPF.Translator.GCloudTrad
{
    public class TranslateProvider
    {
        private static readonly string _projectId = "your-gcp-project-id";
        public static TranslateProvider Instance = new TranslateProvider();
        private static TranslationServiceClient _client;

        public async Task<string> ExecuteAsync(string text, string language, CancellationToken cancellationToken = default)
        {
            // Blank or whitespace-only text comes back unchanged, with no request sent and no
            // client created.
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            // A missing target language throws before any network work.
            if (string.IsNullOrWhiteSpace(language))
            {
                throw new ArgumentException();
            }

            // The first call that gets this far creates the client, and later calls reuse it from
            // the static field.
            if (_client is null)
            {
                _client = await TranslationServiceClient.CreateAsync();
            }

            // The source language is always English, and the request is scoped to the project's
            // us-central1 location.
            var request = new TranslateTextRequest
            {
                Contents = { text },
                SourceLanguageCode = "en",
                TargetLanguageCode = language,
                Model = string.Empty,
                ParentAsLocationName = Google.Api.Gax.ResourceNames.LocationName.FromProjectLocation(_projectId, "us-central1")
            };

            var response = await _client.TranslateTextAsync(request);

            // The service HTML-escapes its output, so entities like &amp; are decoded here; only
            // the first result is read, matching the single input string.
            return System.Web.HttpUtility.HtmlDecode(response.Translations[0].TranslatedText);
        }
    }
}
