/*
 * Declares a try-style contract for translating a source string into a target culture.
 */
namespace WelraLix
{
	using System.Globalization;

	public interface ITranslationService
	{
		/// <summary>
		/// The returned bool reports success, and the text comes back through translation.
		/// </summary>
		bool TryTranslateFromPreheated(CultureInfo targetCulture, string source, out string translation);
	}
}
